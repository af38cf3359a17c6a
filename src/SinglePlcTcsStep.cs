/*
 * A test step that owns one PLC. The constructor adds MES controls: a disable-MES check box and
 * the test-upload and limit-setting buttons. InitPlc later supplies the PLC, sets its address,
 * port, heartbeat and strategy, hooks the caller's IO change handler and adds the PLC debug
 * buttons. The button handlers all act on that single mPLC and report through EmitNewMsg under the
 * PLC's name. InitPlc, or the PLC setter, must supply the device before any PLC use, and IoEvent
 * throws until then.
 */
using System;
using System.Windows.Forms;

namespace DataCollection
{
    /// <summary>
    /// 在普通工序的基础上定制，添加了以下功能：
    /// 1. 具有唯一的PLC，这个PLC负责采集工序的IO信息。
    /// 2. 创建IO检测事件
    /// </summary>
    public abstract class SinglePlcTcsStep : TcsStep
    {
        /// <summary>
        /// Set by InitPlc or the PLC property; every handler below dereferences it without a null
        /// check.
        /// </summary>
        protected PLCDevice mPLC;
        private CheckBox mCheckDisableMes = new CheckBox();
        /// <summary>
        /// Created only in CreatePlcDebugControls, so the read and write handlers work only after
        /// InitPlc; its text is used as the PLC address.
        /// </summary>
        private TextBox mTextAddress;

        public SinglePlcTcsStep()
        {
            CreateMESControls();
        }

        /// <summary>
        /// The button text doubles as the connection state, with "连接PLC" meaning disconnected. If
        /// Open throws, the text is left unchanged so the next click tries again. The device status
        /// event is raised for the PLC afterwards, whatever the outcome.
        /// </summary>
        private void btnConnPLC_clicked(object sender, EventArgs args)
        {
            var button = (Button)sender;
            if (button.Text == "连接PLC")
            {
                try
                {
                    mPLC.Open();
                    EmitNewMsg(mPLC.Name, "PLC连接成功", StepMsgType.Info);
                    button.Text = "断开PLC";
                }
                catch (Exception)
                {
                    EmitNewMsg(mPLC.Name, "PLC连接错误", StepMsgType.Info);
                }
            }
            else
            {
                button.Text = "连接PLC";
                mPLC.Close();
                EmitNewMsg(mPLC.Name, "PLC断开连接", StepMsgType.Info);
            }

            EmitDeviceStatusChanged(mPLC);
        }

        private void btnDebugPLC_clicked(object sender, EventArgs args)
        {
            var plcWin = new FormPlcDebug();
            plcWin.PLC = mPLC;
            plcWin.Show();
        }

        private void btnInitOutput_clicked(object sender, EventArgs args)
        {
            mPLC.InitOutput();
            EmitNewMsg(mPLC.Name, "输出复位", StepMsgType.Info);
        }

        private void BtnRead_Click(object sender, EventArgs e)
        {
            // Reads the boolean at the typed address and reports it as "address=value".
            EmitNewMsg(mPLC.Name, mTextAddress.Text + "=" + mPLC.ReadBool(mTextAddress.Text), StepMsgType.Info);
        }

        private void btnStepLimits_clicked(object sender, EventArgs e)
        {
            // Modal; the limit editor is built from MesApi and this step's component name.
            var win = new FormStepLimits(MesApi, ComponentName);
            win.ShowDialog();
        }

        private void btnTestMes_clicked(object sender, EventArgs e)
        {
            var win = new FormUploadStepData(ComponentName, MesApi, StepList);

            win.ShowDialog();
        }

        private void BtnWriteFalse_Click(object sender, EventArgs e)
        {
            mPLC.WriteBool(mTextAddress.Text, false);
        }

        private void BtnWriteTrue_Click(object sender, EventArgs e)
        {
            mPLC.WriteBool(mTextAddress.Text, true);
        }

        public void CreateMESControls()
        {
            mCheckDisableMes.Text = "屏蔽MES";
            // The check box goes straight into GuiControls, while the buttons go through
            // AddButton.
            GuiControls.Add(mCheckDisableMes);
            AddButton("测试MES", btnTestMes_clicked, true);
            AddButton("上下限设置", btnStepLimits_clicked, true);
        }

        private void CreatePlcDebugControls()
        {
            AddButton("连接PLC", btnConnPLC_clicked, true);
            AddButton("PLC调试", btnDebugPLC_clicked, true);
            AddButton("读PLC", BtnRead_Click, true);
            mTextAddress = new TextBox();
            GuiDebugControls.Add(mTextAddress);
            AddButton("写True", BtnWriteTrue_Click, true);
            AddButton("写False", BtnWriteFalse_Click, true);
            AddButton("初始化输出", btnInitOutput_clicked, false);
        }

        /// <summary>
        /// Each call adds another set of debug buttons and subscribes the handler again, so calling
        /// it twice duplicates both. The PLC starts with Status "未连接" until the connect button
        /// opens it.
        /// </summary>
        public void InitPlc(PLCDevice d, ProcessStrategy strategy, string plcAddress, short plcPort,
            string heartBeatAddress, int heartBeatMs, ValueChangedEvent handler)
        {
            mPLC = d;
            CreatePlcDebugControls();
            mPLC.Name = "PLC";
            mPLC.Status = "未连接";
            mPLC.Ip = plcAddress;
            mPLC.Port = plcPort;
            mPLC.HeartBeatPlcAddress = heartBeatAddress;
            mPLC.HeartBeatTimeMs = heartBeatMs;
            mPLC.Strategy = strategy;
            // The caller's handler receives this PLC's IO value changes, which is how the step
            // gets its IO detection events.
            mPLC.IoEvent.ValueChanged += handler;
            StepDevices.Add(mPLC);
        }

        public PLCDevice PLC
        {
            get { return mPLC; }
            set { mPLC = value; }
        }

        public JPIoEvent IoEvent
        {
            get
            {
                // Stops IO watch addresses from being registered before a PLC has been supplied.
                if (mPLC == null)
                    throw new Exception("PLC还未创建，无法注册io检测地址");
                return mPLC.IoEvent;
            }
        }

        public bool IsMesDisabled
        {
            // Backed directly by the check box, so the UI and code read and write one flag.
            get { return mCheckDisableMes.Checked; }
            set { mCheckDisableMes.Checked = value; }
        }
    }
}
