namespace StationExample
{
    partial class FormMain
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows 窗体设计器生成的代码

        private void InitializeComponent()
        {
            this.grpStep = new System.Windows.Forms.GroupBox();
            this.grpDebug = new System.Windows.Forms.GroupBox();
            this.scanCodeBox = new DataCollection.ScanCodeGroupBox("产品条码", 1);
            this.listMsg = new System.Windows.Forms.ListBox();
            this.btnStart = new System.Windows.Forms.Button();
            this.btnStop = new System.Windows.Forms.Button();
            this.SuspendLayout();
            this.grpStep.Location = new System.Drawing.Point(12, 12);
            this.grpStep.Size = new System.Drawing.Size(260, 90);
            this.grpStep.Text = "工位";
            this.grpDebug.Location = new System.Drawing.Point(12, 108);
            this.grpDebug.Size = new System.Drawing.Size(260, 150);
            this.grpDebug.Text = "调试";
            this.scanCodeBox.Location = new System.Drawing.Point(280, 12);
            this.scanCodeBox.Size = new System.Drawing.Size(500, 246);
            this.listMsg.Location = new System.Drawing.Point(12, 264);
            this.listMsg.Size = new System.Drawing.Size(768, 160);
            this.btnStart.Location = new System.Drawing.Point(12, 432);
            this.btnStart.Size = new System.Drawing.Size(90, 28);
            this.btnStart.Text = "开始";
            this.btnStart.Click += new System.EventHandler(this.btnStart_Click);
            this.btnStop.Enabled = false;
            this.btnStop.Location = new System.Drawing.Point(110, 432);
            this.btnStop.Size = new System.Drawing.Size(90, 28);
            this.btnStop.Text = "停止";
            this.btnStop.Click += new System.EventHandler(this.btnStop_Click);
            this.ClientSize = new System.Drawing.Size(792, 472);
            this.Controls.Add(this.grpStep);
            this.Controls.Add(this.grpDebug);
            this.Controls.Add(this.scanCodeBox);
            this.Controls.Add(this.listMsg);
            this.Controls.Add(this.btnStart);
            this.Controls.Add(this.btnStop);
            this.Text = "示例工位";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.FormMain_FormClosing);
            this.ResumeLayout(false);
        }

        #endregion

        private System.Windows.Forms.GroupBox grpStep;
        private System.Windows.Forms.GroupBox grpDebug;
        private DataCollection.ScanCodeGroupBox scanCodeBox;
        private System.Windows.Forms.ListBox listMsg;
        private System.Windows.Forms.Button btnStart;
        private System.Windows.Forms.Button btnStop;
    }
}
