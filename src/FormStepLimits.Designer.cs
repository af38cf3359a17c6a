namespace DataCollection
{
    partial class FormStepLimits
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
            this.gridLimits = new System.Windows.Forms.DataGridView();
            this.colId = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.colStepName = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.colItemName = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.colLowLimit = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.colUpLimit = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.btnSave = new System.Windows.Forms.Button();
            this.txtReply = new System.Windows.Forms.RichTextBox();
            ((System.ComponentModel.ISupportInitialize)(this.gridLimits)).BeginInit();
            this.SuspendLayout();
            // 
            // gridLimits
            // 
            this.gridLimits.AllowUserToAddRows = false;
            this.gridLimits.AllowUserToDeleteRows = false;
            this.gridLimits.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.colId,
            this.colStepName,
            this.colItemName,
            this.colLowLimit,
            this.colUpLimit});
            this.gridLimits.Location = new System.Drawing.Point(12, 12);
            this.gridLimits.Name = "gridLimits";
            this.gridLimits.RowHeadersVisible = false;
            this.gridLimits.Size = new System.Drawing.Size(520, 260);
            this.gridLimits.TabIndex = 0;
            // 
            // colId
            // 
            this.colId.HeaderText = "ID";
            this.colId.Name = "colId";
            this.colId.ReadOnly = true;
            this.colId.Width = 50;
            // 
            // colStepName
            // 
            this.colStepName.HeaderText = "工序";
            this.colStepName.Name = "colStepName";
            this.colStepName.ReadOnly = true;
            // 
            // colItemName
            // 
            this.colItemName.HeaderText = "数据项";
            this.colItemName.Name = "colItemName";
            this.colItemName.ReadOnly = true;
            // 
            // colLowLimit
            // 
            this.colLowLimit.HeaderText = "下限";
            this.colLowLimit.Name = "colLowLimit";
            // 
            // colUpLimit
            // 
            this.colUpLimit.HeaderText = "上限";
            this.colUpLimit.Name = "colUpLimit";
            // 
            // btnSave
            // 
            this.btnSave.Location = new System.Drawing.Point(415, 278);
            this.btnSave.Name = "btnSave";
            this.btnSave.Size = new System.Drawing.Size(117, 23);
            this.btnSave.TabIndex = 1;
            this.btnSave.Text = "保存上下限";
            this.btnSave.UseVisualStyleBackColor = true;
            this.btnSave.Click += new System.EventHandler(this.btnSave_Click);
            // 
            // txtReply
            // 
            this.txtReply.Location = new System.Drawing.Point(12, 307);
            this.txtReply.Name = "txtReply";
            this.txtReply.Size = new System.Drawing.Size(520, 120);
            this.txtReply.TabIndex = 2;
            this.txtReply.Text = "";
            // 
            // FormStepLimits
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.ClientSize = new System.Drawing.Size(544, 439);
            this.Controls.Add(this.txtReply);
            this.Controls.Add(this.btnSave);
            this.Controls.Add(this.gridLimits);
            this.Name = "FormStepLimits";
            this.Text = "工序上下限";
            this.Load += new System.EventHandler(this.FormStepLimits_Load);
            ((System.ComponentModel.ISupportInitialize)(this.gridLimits)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.DataGridView gridLimits;
        private System.Windows.Forms.DataGridViewTextBoxColumn colId;
        private System.Windows.Forms.DataGridViewTextBoxColumn colStepName;
        private System.Windows.Forms.DataGridViewTextBoxColumn colItemName;
        private System.Windows.Forms.DataGridViewTextBoxColumn colLowLimit;
        private System.Windows.Forms.DataGridViewTextBoxColumn colUpLimit;
        private System.Windows.Forms.Button btnSave;
        private System.Windows.Forms.RichTextBox txtReply;
    }
}
