namespace DataCollection
{
    partial class FormUploadStepData
    {
        /// <summary>
        /// 必需的设计器变量。
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// 清理所有正在使用的资源。
        /// </summary>
        /// <param name="disposing">如果应释放托管资源，为 true；否则为 false。</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows 窗体设计器生成的代码

        /// <summary>
        /// 设计器支持所需的方法 - 不要修改
        /// 使用代码编辑器修改此方法的内容。
        /// </summary>
        private void InitializeComponent()
        {
            this.gvData = new System.Windows.Forms.DataGridView();
            this.cboStepName = new System.Windows.Forms.ComboBox();
            this.label1 = new System.Windows.Forms.Label();
            this.btnUpload = new System.Windows.Forms.Button();
            this.ItemName = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.ColCaption = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.ColType = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.ColValue = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.label2 = new System.Windows.Forms.Label();
            this.radioOk = new System.Windows.Forms.RadioButton();
            this.radioNG = new System.Windows.Forms.RadioButton();
            this.txtReply = new System.Windows.Forms.RichTextBox();
            this.label3 = new System.Windows.Forms.Label();
            this.txtCode = new System.Windows.Forms.TextBox();
            this.btnGenCode = new System.Windows.Forms.Button();
            this.txtReq = new System.Windows.Forms.RichTextBox();
            ((System.ComponentModel.ISupportInitialize)(this.gvData)).BeginInit();
            this.SuspendLayout();
            // 
            // gvData
            // 
            this.gvData.AllowUserToAddRows = false;
            this.gvData.AllowUserToDeleteRows = false;
            this.gvData.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.gvData.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.ItemName,
            this.ColCaption,
            this.ColType,
            this.ColValue});
            this.gvData.Location = new System.Drawing.Point(12, 39);
            this.gvData.Name = "gvData";
            this.gvData.RowHeadersVisible = false;
            this.gvData.RowTemplate.Height = 23;
            this.gvData.Size = new System.Drawing.Size(541, 273);
            this.gvData.TabIndex = 0;
            // 
            // cboStepName
            // 
            this.cboStepName.FormattingEnabled = true;
            this.cboStepName.Location = new System.Drawing.Point(83, 9);
            this.cboStepName.Name = "cboStepName";
            this.cboStepName.Size = new System.Drawing.Size(121, 20);
            this.cboStepName.TabIndex = 1;
            this.cboStepName.SelectedIndexChanged += new System.EventHandler(this.cboStepName_SelectedIndexChanged);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(12, 12);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(65, 12);
            this.label1.TabIndex = 2;
            this.label1.Text = "请选择工序";
            // 
            // btnUpload
            // 
            this.btnUpload.Location = new System.Drawing.Point(478, 322);
            this.btnUpload.Name = "btnUpload";
            this.btnUpload.Size = new System.Drawing.Size(75, 23);
            this.btnUpload.TabIndex = 3;
            this.btnUpload.Text = "上传";
            this.btnUpload.UseVisualStyleBackColor = true;
            this.btnUpload.Click += new System.EventHandler(this.btnUpload_Click);
            // 
            // ItemName
            // 
            this.ItemName.HeaderText = "数据项";
            this.ItemName.Name = "ItemName";
            // 
            // ColCaption
            // 
            this.ColCaption.HeaderText = "说明";
            this.ColCaption.Name = "ColCaption";
            // 
            // ColType
            // 
            this.ColType.HeaderText = "类型";
            this.ColType.Name = "ColType";
            // 
            // ColValue
            // 
            this.ColValue.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            this.ColValue.HeaderText = "内容";
            this.ColValue.Name = "ColValue";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(12, 327);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(41, 12);
            this.label2.TabIndex = 4;
            this.label2.Text = "结果：";
            // 
            // radioOk
            // 
            this.radioOk.AutoSize = true;
            this.radioOk.Checked = true;
            this.radioOk.Location = new System.Drawing.Point(59, 325);
            this.radioOk.Name = "radioOk";
            this.radioOk.Size = new System.Drawing.Size(35, 16);
            this.radioOk.TabIndex = 5;
            this.radioOk.TabStop = true;
            this.radioOk.Text = "OK";
            this.radioOk.UseVisualStyleBackColor = true;
            // 
            // radioNG
            // 
            this.radioNG.AutoSize = true;
            this.radioNG.Location = new System.Drawing.Point(100, 325);
            this.radioNG.Name = "radioNG";
            this.radioNG.Size = new System.Drawing.Size(35, 16);
            this.radioNG.TabIndex = 6;
            this.radioNG.TabStop = true;
            this.radioNG.Text = "NG";
            this.radioNG.UseVisualStyleBackColor = true;
            // 
            // txtReply
            // 
            this.txtReply.Location = new System.Drawing.Point(314, 349);
            this.txtReply.Name = "txtReply";
            this.txtReply.Size = new System.Drawing.Size(239, 118);
            this.txtReply.TabIndex = 7;
            this.txtReply.Text = "";
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(266, 12);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(29, 12);
            this.label3.TabIndex = 8;
            this.label3.Text = "条码";
            // 
            // txtCode
            // 
            this.txtCode.Location = new System.Drawing.Point(301, 9);
            this.txtCode.Name = "txtCode";
            this.txtCode.Size = new System.Drawing.Size(154, 21);
            this.txtCode.TabIndex = 9;
            // 
            // btnGenCode
            // 
            this.btnGenCode.Location = new System.Drawing.Point(461, 7);
            this.btnGenCode.Name = "btnGenCode";
            this.btnGenCode.Size = new System.Drawing.Size(92, 23);
            this.btnGenCode.TabIndex = 10;
            this.btnGenCode.Text = "生成随机数值";
            this.btnGenCode.UseVisualStyleBackColor = true;
            this.btnGenCode.Click += new System.EventHandler(this.btnGenCode_Click);
            // 
            // txtReq
            // 
            this.txtReq.Location = new System.Drawing.Point(12, 349);
            this.txtReq.Name = "txtReq";
            this.txtReq.Size = new System.Drawing.Size(296, 118);
            this.txtReq.TabIndex = 11;
            this.txtReq.Text = "";
            // 
            // FormUploadStepData
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.ClientSize = new System.Drawing.Size(565, 479);
            this.Controls.Add(this.txtReq);
            this.Controls.Add(this.btnGenCode);
            this.Controls.Add(this.txtCode);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.txtReply);
            this.Controls.Add(this.radioNG);
            this.Controls.Add(this.radioOk);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.btnUpload);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.cboStepName);
            this.Controls.Add(this.gvData);
            this.Name = "FormUploadStepData";
            this.Text = "MES数据上传测试";
            this.Load += new System.EventHandler(this.FormUploadStepData_Load);
            ((System.ComponentModel.ISupportInitialize)(this.gvData)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.DataGridView gvData;
        private System.Windows.Forms.ComboBox cboStepName;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Button btnUpload;
        private System.Windows.Forms.DataGridViewTextBoxColumn ItemName;
        private System.Windows.Forms.DataGridViewTextBoxColumn ColCaption;
        private System.Windows.Forms.DataGridViewTextBoxColumn ColType;
        private System.Windows.Forms.DataGridViewTextBoxColumn ColValue;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.RadioButton radioOk;
        private System.Windows.Forms.RadioButton radioNG;
        private System.Windows.Forms.RichTextBox txtReply;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.TextBox txtCode;
        private System.Windows.Forms.Button btnGenCode;
        private System.Windows.Forms.RichTextBox txtReq;
    }
}
