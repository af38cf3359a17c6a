/*
 * Window that shows one ExampleStep. The constructor places the step's normal and debug controls
 * in two-column grids and subscribes to its message, device-status and new-product events; these
 * append timestamped lines to the message list or add product codes to the scan box. Start and
 * Stop call the step and swap which button is enabled, and closing the form stops a running step.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using DataCollection;

namespace StationExample
{
    public partial class FormMain : Form
    {
        private ExampleStep mStep;

        public FormMain(ExampleStep step)
        {
            mStep = step;
            InitializeComponent();
            LayoutControls(grpStep, mStep.GuiControls);
            LayoutControls(grpDebug, mStep.GuiDebugControls);
            mStep.NewMsgArrived += (obj, args) => AddMsg(args.TargetName, args.Message);
            mStep.DeviceStatusChanged += (obj, args) => AddMsg(((Device)obj).Name, ((Device)obj).Status);
            mStep.NewStepProductArrived += (obj, args) => RunOnUi(() => scanCodeBox.AddNewCode(0, ((Product)obj).Code));
        }

        private void LayoutControls(GroupBox box, List<Control> controls)
        {
            var layout = new GridLayout(box);
            layout.VertPadding = box.Font.Height + 5;
            for (int i = 0; i < controls.Count; i++)
            {
                box.Controls.Add(controls[i]);
                // Fills row by row, two controls per row: index 3 goes to row 1, column 1.
                layout.AddChildControl(controls[i], i / 2, i % 2, 1, 1, false, true);
            }
            layout.UpdateSize();
        }

        //PLC的IO线程发来的消息转到界面线程
        private void RunOnUi(Action action)
        {
            // Events can still arrive after the window has closed, and invoking on a disposed form
            // would throw.
            if (IsDisposed)
            {
                return;
            }
            if (InvokeRequired)
            {
                BeginInvoke(action);
            }
            else
            {
                action();
            }
        }

        private void AddMsg(string target, string msg)
        {
            // The timestamp is taken on the raising thread before marshalling, so it is the time
            // of the event, not of the list update.
            string line = DateTime.Now.ToString("HH:mm:ss") + " [" + target + "] " + msg;
            RunOnUi(() => listMsg.Items.Insert(0, line));
        }

        private void btnStart_Click(object sender, EventArgs e)
        {
            mStep.StartWorking();
            btnStart.Enabled = false;
            btnStop.Enabled = true;
        }

        private void btnStop_Click(object sender, EventArgs e)
        {
            mStep.StopWorking();
            btnStart.Enabled = true;
            btnStop.Enabled = false;
        }

        private void FormMain_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (mStep.IsWorking)
            {
                mStep.StopWorking();
            }
        }
    }
}
