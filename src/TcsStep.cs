/*
 * Abstract base for one process stage. It owns a set of devices, the products and repos it tracks,
 * the controls it offers to the UI, and a CSV writer for product records. The constructor opens
 * that day's CSV file in a data folder beside the executable, typed by the subclass's
 * StepProductType. StartWorking opens every device with a back-reference to the step, StopWorking
 * closes them, and both report through the device status event. Events are raised through the Emit
 * methods, which call handlers synchronously on the caller's thread.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using RENNETEC;

namespace DataCollection
{
    /// <summary>
    /// 此类代表了1个工艺段，里面可以包含若干数据采集装置
    /// </summary>
    public abstract class TcsStep
    {
        #region 属性
        #region 事件
        //长事件定义
        public StepMsgHandler NewMsgArrived
        {
            // The setter combines rather than replaces: NewMsgArrived = h adds h to the existing
            // handlers, and no handler can be removed through this property. The getter returns
            // the combined delegate, and the five properties below follow the same rule.
            get => mMsgHandler; set => mMsgHandler += value;
        }
        public DeviceStatusChanged DeviceStatusChanged
        {
            get => mDeviceChangedHandler; set => mDeviceChangedHandler += value;
        }
        public NewStepProductHandler NewStepProductArrived
        {
            get => mNewProductHandler; set => mNewProductHandler += value;
        }
        public StepProductStatusChangedHandler StepProductStatusChanged {
            get => mProductStatusChanged; set => mProductStatusChanged += value;
        }
        public NewStepRepoHandler NewStepRepoArrived {
            get => mNewRepoHandler; set => mNewRepoHandler += value;
        }
        public StepRepoDataChangedHandler StepRepoDataChanged {
            get => mRepoDataChanged; set => mRepoDataChanged += value;
        }
        private event DeviceStatusChanged? mDeviceChangedHandler;
        private event StepMsgHandler? mMsgHandler;
        private event NewStepProductHandler? mNewProductHandler;
        private event NewStepRepoHandler? mNewRepoHandler;
        private event StepProductStatusChangedHandler? mProductStatusChanged;
        private event StepRepoDataChangedHandler? mRepoDataChanged;
        #endregion
        /// <summary>
        /// Read by the base constructor to create the CSV writer before the subclass constructor
        /// has run, so an override must not depend on fields that constructor sets.
        /// </summary>
        public abstract Type StepProductType { get; }
        /// <summary>
        /// Steps that don't override this report no repo type.
        /// </summary>
        public virtual Type? StepRepoType
        {
            get
            {
                return null;
            }
        }
        public abstract string ComponentName
        {
            get;
        }
        private List<StepData> stepList = new List<StepData>();
        public List<StepData> StepList
        {
            get => stepList;
        }

        //MES对象
        private MES_Api mesApi = new MES_Api();

        public MES_Api MesApi { get => mesApi; }        
        //状态变量
        private bool mIsWorking;
        /// <summary>
        /// True from the start of StartWorking until StopWorking; it does not reflect whether any
        /// device actually opened.
        /// </summary>
        public bool IsWorking { get => mIsWorking; }
        //界面UI=========================        
        private List<Control> guiControls = new List<Control>();
        private List<Control> guiDebugControls = new List<Control>();
        //当前工位所控制的装置
        private List<Device> stepDevices = new List<Device>();
        //当前工位还包含的数据
        private List<Product> products = new List<Product>();
        private List<Repo> repos = new List<Repo>();
        /// <summary>
        /// Both lists only collect controls in call order; the Add methods below never place them
        /// on a form themselves.
        /// </summary>
        public List<Control> GuiControls { get => guiControls; set => guiControls = value; }
        public List<Control> GuiDebugControls { get => guiDebugControls; set => guiDebugControls = value; }
        /// <summary>
        /// 对于工位的数据，基于泛型
        /// </summary>
        public List<Device> StepDevices { get => stepDevices; set => stepDevices = value; }
        public List<Product> Products { get => products; set => products = value; }
        public List<Repo> Repos { get => repos; set => repos = value; }

        /// <summary>
        /// Opened once in the constructor and closed only by the finalizer.
        /// </summary>
        private  CsvWriter mCsv;
        #endregion
        #region 构造函数
        public TcsStep() {

            // StepProductType is a virtual call made here from the base constructor, so it
            // resolves to the subclass override.
            mCsv =new CsvWriter(StepProductType);
            string executablePathFile = Application.ExecutablePath;
            FileInfo execFile = new FileInfo(executablePathFile);
            string dir = execFile.DirectoryName;
            // The path is the executable's folder, then data, then the construction day as
            // yyyyMMdd with .csv. The file is opened only here, so a step instance keeps writing
            // to that same file after the day changes.
            string prodCsv = dir + "\\data\\" + DateTime.Now.ToString("yyyyMMdd") + ".csv";
            mCsv.Open(prodCsv,false);
        }
        #endregion

        #region CSV
        /// <summary>
        /// Appends one product record to the CSV file opened in the constructor.
        /// </summary>
        public void WriteProductToCsv(Product p)
        {
            if(mCsv != null)
            {
                mCsv.Write(p);                
            }
        }
        #endregion

        #region 委托函数
        /// <summary>
        /// 根据sttus和site查找相关的产品,仅仅供外部函数查询使用
        /// </summary>
        public Product? FindProductBySiteAndStatus(string site,int status)
        {
            // Linear scan that returns the first product matching both site and status, or null if
            // none does. ElementAt on a List uses its indexer, so each lookup is direct.
            for (int i = 0; i < products.Count; i++)
            {
                var p = products.ElementAt(i);
                if (p.Site == site && p.Status == status)
                {
                    return p;
                }
            }
            return null;
        }
        /// <summary>
        /// Exact code match; if the list holds the same code twice, the earlier entry is returned.
        /// </summary>
        public Product? FindProductByCode(string code)
        {
            for (int i = 0; i < products.Count; i++)
            {
                var p = products.ElementAt(i);
                if (p.Code == code)
                {
                    return p;
                }
            }
            return null;
        }
        /// <summary>
        /// Returns the first product with that status in list order, so when several share it,
        /// insertion order decides which one comes back.
        /// </summary>
        public Product? FindProductByStatus(int status)
        {
            for(int i = 0; i < products.Count; i++)
            {
                var p = products.ElementAt(i);
                if (p.Status == status)
                {
                    return p;
                }
            }
            return null;
        }
        /// <summary>
        /// 根据名字来找>当前工位的数据
        /// </summary>
        public StepData? FindStepDataByName(string stepName)
        {
            // Exact, case-sensitive name comparison; with duplicate names, the first in StepList
            // wins.
            foreach (var i in stepList)
            {
                if (i.Name == stepName)
                {
                    return i;
                }
            }
            return null;
        }
        /// <summary>
        /// Sets IsWorking before touching any device. Each device gets the debug flag and
        /// WorkingStep before Open, so a device's own failure handling can report through this
        /// step's EmitErrorMsg.
        /// </summary>
        public void StartWorking(bool debugMode = false)
        {
            EmitNewMsg("系统", "开始运行", StepMsgType.Info);

            mIsWorking = true;
            foreach (var i in stepDevices)
            {

                i.IsDebugMode = debugMode;
                i.WorkingStep = this;
                // Each device has its own try, so a throwing Open becomes an error message and the
                // loop moves on. That device gets no status-changed event, while devices that
                // catch their own errors still get one.
                try
                {
                    i.Open();
                    // Only a type whose immediate base class is PLCDevice matches; a class two
                    // levels below PLCDevice is not cast here and its IO loop is not started.
                    if (i.GetType().BaseType == typeof(PLCDevice))
                    {
                        ((PLCDevice)i).StartIoEventLoop();
                    }
                    EmitDeviceStatusChanged(i);
                }
                catch (Exception e)
                {
                     
                    EmitErrorMsg(e.Message);
                }
            }         
        }
        /// <summary>
        /// Clears IsWorking first, then closes devices in list order. Unlike StartWorking, no
        /// per-device catch is used, so an exception from one Close propagates to the caller before
        /// the remaining devices are visited.
        /// </summary>
        public void StopWorking()
        {
            mIsWorking = false;
            foreach (var i in stepDevices)
            {
                i.Close();
                // The same immediate-base check as in StartWorking decides which IO loops are
                // stopped; this happens after the device is closed.
                if (i.GetType().BaseType == typeof(PLCDevice))
                {
                    ((PLCDevice)i).StopIoEventLoop();
                }
                EmitDeviceStatusChanged(i);
            }
            EmitNewMsg("系统", "停止运行", StepMsgType.Info);
        }
        #endregion
        #region GUI界面函数
        /// <summary>
        /// 添加1个GUI按钮
        /// </summary>
        public void AddButton(string text, EventHandler clickHandler,bool isDebug = false) {
            // The button goes to the debug list when isDebug is set and to GuiControls otherwise.
            // Nothing is returned, so only clickHandler links it back to the caller.
            Button button = new Button
            {
                Text = text
            };
            button.Click += clickHandler;
            if (isDebug)
            {
                guiDebugControls.Add(button);
            }
            else
            {
                GuiControls.Add(button);
            }
        }
        /// <summary>
        /// Returned so the caller can read or set Checked. Click is hooked rather than
        /// CheckedChanged, so setting Checked from code does not call clickHandler.
        /// </summary>
        public CheckBox AddCheckBox(string name, EventHandler clickHandler, bool isDebug = false)
        {
            CheckBox cb = new CheckBox
            {
                Text = name
            };
            cb.Click += clickHandler;
            if (isDebug)
            {
                guiDebugControls.Add(cb);
                return cb;
            }
            else
            {
                GuiControls.Add(cb);
                return cb;
            }
        }
        /// <summary>
        /// Adds a caption label and the combo box as two consecutive entries, always in
        /// GuiControls. The handler runs on SelectedIndexChanged, which also fires when code
        /// changes SelectedIndex.
        /// </summary>
        public ComboBox AddComboBox(string name, EventHandler clickHandler)
        {            
            Label labelName = new Label
            {
                Text = name
            };
            GuiControls.Add(labelName);
            ComboBox cb = new ComboBox();
            cb.SelectedIndexChanged += clickHandler;
            GuiControls.Add(cb);
            return cb;
        }
        /// <summary>
        /// One invisible label, taking a single slot in the control list.
        /// </summary>
        public void AddPlaceHolder()
        {
            Label placeHolder = new Label
            {
                Visible = false
            };
            GuiControls.Add(placeHolder);
        }
        /// <summary>
        /// Two invisible labels, so this takes two slots where AddPlaceHolder takes one.
        /// </summary>
        public void AddSeperator()
        {
            Label label = new Label
            {
                Visible = false
            };
            GuiControls.Add(label);
            Label label2 = new Label
            {
                Visible = false
            };
            GuiControls.Add(label2);
        }
        /// <summary>
        /// 添加1个文本框和对应的标签
        /// </summary>
        public TextBox AddTextbox(string name, bool isDebug = false) {
            // The label and the text box go to the same list as a consecutive pair, chosen by
            // isDebug. The text box is returned so the caller can read or update it.
            Label labelName = new Label
            {
                Text = name
            };
            if (isDebug)
            {
                guiDebugControls.Add(labelName);
            }
            else
            {
                GuiControls.Add(labelName);
            }
            TextBox tb = new TextBox();
            if (isDebug)
            {
                guiDebugControls.Add(tb);
                return tb;
            }
            else
            {
                GuiControls.Add(tb);
                return tb;
            }
        }
        #endregion
        #region 多线程调用GUI
        //多线程调用相关===============
        private delegate void UpdateTextBoxValueCallback(TextBox tb, string text);
        private void UpdateTextBoxValue(TextBox tb, string text)
        {
            try
            {

                if (mIsWorking && tb.InvokeRequired)
                {
                    UpdateTextBoxValueCallback callback =
                    new UpdateTextBoxValueCallback(UpdateTextBoxValue);
                    //刚关闭程序由于关闭overlab controls,需要检查控件是否被释放 
                    if (!tb.IsDisposed)
                    {
                        object[] paramList = new object[] { tb, text };
                        tb.Invoke(callback, paramList);
                    }
                }
                else
                {
                    tb.Text = text;
                }
            }
            catch (Exception e)
            {
                JPLog.Instance.WriteInfo(e.Message);
            }
        }
        #endregion
        #region 事件
        /// <summary>
        /// Stamps the message with local time and calls every handler synchronously. With no
        /// handler attached, nothing is built and the message is dropped.
        /// </summary>
        public void EmitNewMsg(string target, string msg, StepMsgType t)
        {
            if (mMsgHandler != null)
            {
                StepMsgEventArgs e = new StepMsgEventArgs
                {
                    EventTime = DateTime.Now,
                    TargetName = target,
                    Message = msg,
                    MsgType = t
                };
                mMsgHandler(this, e);
            }
        }
        /// <summary>
        /// Same as EmitNewMsg, with the target fixed to 系统 and type Error; devices reach it through
        /// their WorkingStep.
        /// </summary>
        public void EmitErrorMsg(string msg)
        {
            if (mMsgHandler != null)
            {
                StepMsgEventArgs e = new StepMsgEventArgs
                {
                    EventTime = DateTime.Now,
                    TargetName = "系统",
                    Message = msg,
                    MsgType = StepMsgType.Error
                };
                mMsgHandler(this, e);
            }
        }
        /// <summary>
        /// Same shape as EmitErrorMsg, but with type Debug.
        /// </summary>
        public void EmitDebugError(string msg)
        {
            if (mMsgHandler != null)
            {
                StepMsgEventArgs e = new StepMsgEventArgs
                {
                    EventTime = DateTime.Now,
                    TargetName = "系统",
                    Message = msg,
                    MsgType = StepMsgType.Debug
                };
                mMsgHandler(this, e);
            }
        }
        /// <summary>
        /// The device itself is the sender and the EventArgs carry nothing, so handlers read state
        /// such as Status from the device.
        /// </summary>
        public void EmitDeviceStatusChanged(Device d)
        {
            if(mDeviceChangedHandler != null)
            {
                mDeviceChangedHandler(d, new EventArgs());
            }
        }
        /// <summary>
        /// Product and repo events follow the same pattern: the object is passed as sender with
        /// empty EventArgs, and nothing happens when no handler is attached.
        /// </summary>
        public void EmitNewProduct(Product p)
        {
            if(mNewProductHandler!= null)
            {
                mNewProductHandler(p, new EventArgs());
            }
        }
        public void EmitProductStatusChanged(Product p)
        {
            if (mProductStatusChanged != null)
            {
                mProductStatusChanged(p, new EventArgs());
            }
        }
        public void EmitRepoDataChanged(Repo p)
        {
            if (mRepoDataChanged != null)
            {
                mRepoDataChanged(p, new EventArgs());
            }
        }
        public void EmitNewRepo(Repo p)
        {
            if (mNewRepoHandler != null)
            {
                mNewRepoHandler(p, new EventArgs());
            }
        }
        #endregion
        /// <summary>
        /// Runs only when the garbage collector finalizes the step, at no fixed time. The class
        /// offers no other call that closes the CSV file.
        /// </summary>
        ~TcsStep(){
            mCsv.Close();
        }
    }
}
