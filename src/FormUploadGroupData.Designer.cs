namespace DataCollection
{
    partial class FormUploadGroupData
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
            this.label1 = new System.Windows.Forms.Label();
            this.txtParentCode = new System.Windows.Forms.TextBox();
            this.btnGenParentCode = new System.Windows.Forms.Button();
            this.label2 = new System.Windows.Forms.Label();
            this.listChildrenCodes = new System.Windows.Forms.ListBox();
            this.btnGetChildrenCodes = new System.Windows.Forms.Button();
            this.btnUploadGroup = new System.Windows.Forms.Button();
            this.txtReply = new System.Windows.Forms.RichTextBox();
            this.label3 = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.radioOK = new System.Windows.Forms.RadioButton();
            this.radioNG = new System.Windows.Forms.RadioButton();
            this.label5 = new System.Windows.Forms.Label();
            this.txtDeviceId = new System.Windows.Forms.TextBox();
            this.label6 = new System.Windows.Forms.Label();
            this.txtWorkerId = new System.Windows.Forms.TextBox();
            this.label7 = new System.Windows.Forms.Label();
            this.txtShift = new System.Windows.Forms.TextBox();
            this.btnGetChildrenInfo = new System.Windows.Forms.Button();
            this.label8 = new System.Windows.Forms.Label();
            this.txtNewParentCode = new System.Windows.Forms.TextBox();
            this.btnUpdateParent = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(36, 24);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(41, 12);
            this.label1.TabIndex = 0;
            this.label1.Text = "父条码";
            // 
            // txtParentCode
            // 
            this.txtParentCode.Location = new System.Drawing.Point(83, 21);
            this.txtParentCode.Name = "txtParentCode";
            this.txtParentCode.Size = new System.Drawing.Size(187, 21);
            this.txtParentCode.TabIndex = 1;
            // 
            // btnGenParentCode
            // 
            this.btnGenParentCode.Location = new System.Drawing.Point(276, 19);
            this.btnGenParentCode.Name = "btnGenParentCode";
            this.btnGenParentCode.Size = new System.Drawing.Size(117, 23);
            this.btnGenParentCode.TabIndex = 2;
            this.btnGenParentCode.Text = "生成随机码";
            this.btnGenParentCode.UseVisualStyleBackColor = true;
            this.btnGenParentCode.Click += new System.EventHandler(this.btnGenParentCode_Click);
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(12, 48);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(65, 12);
            this.label2.TabIndex = 3;
            this.label2.Text = "子条码列表";
            // 
            // listChildrenCodes
            // 
            this.listChildrenCodes.FormattingEnabled = true;
            this.listChildrenCodes.ItemHeight = 12;
            this.listChildrenCodes.Location = new System.Drawing.Point(83, 48);
            this.listChildrenCodes.Name = "listChildrenCodes";
            this.listChildrenCodes.SelectionMode = System.Windows.Forms.SelectionMode.MultiExtended;
            this.listChildrenCodes.Size = new System.Drawing.Size(187, 220);
            this.listChildrenCodes.TabIndex = 4;
            // 
            // btnGetChildrenCodes
            // 
            this.btnGetChildrenCodes.Location = new System.Drawing.Point(276, 48);
            this.btnGetChildrenCodes.Name = "btnGetChildrenCodes";
            this.btnGetChildrenCodes.Size = new System.Drawing.Size(117, 23);
            this.btnGetChildrenCodes.TabIndex = 5;
            this.btnGetChildrenCodes.Text = "获取未绑定子条码";
            this.btnGetChildrenCodes.UseVisualStyleBackColor = true;
            this.btnGetChildrenCodes.Click += new System.EventHandler(this.btnGetChildrenCodes_Click);
            // 
            // btnUploadGroup
            // 
            this.btnUploadGroup.Location = new System.Drawing.Point(276, 366);
            this.btnUploadGroup.Name = "btnUploadGroup";
            this.btnUploadGroup.Size = new System.Drawing.Size(117, 23);
            this.btnUploadGroup.TabIndex = 6;
            this.btnUploadGroup.Text = "上传堆叠数据";
            this.btnUploadGroup.UseVisualStyleBackColor = true;
            this.btnUploadGroup.Click += new System.EventHandler(this.btnUploadGroup_Click);
            // 
            // txtReply
            // 
            this.txtReply.Location = new System.Drawing.Point(410, 36);
            this.txtReply.Name = "txtReply";
            this.txtReply.Size = new System.Drawing.Size(229, 353);
            this.txtReply.TabIndex = 7;
            this.txtReply.Text = "";
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(408, 21);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(47, 12);
            this.label3.TabIndex = 8;
            this.label3.Text = "MES回复";
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(24, 282);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(53, 12);
            this.label4.TabIndex = 9;
            this.label4.Text = "堆叠结果";
            // 
            // radioOK
            // 
            this.radioOK.AutoSize = true;
            this.radioOK.Checked = true;
            this.radioOK.Location = new System.Drawing.Point(83, 280);
            this.radioOK.Name = "radioOK";
            this.radioOK.Size = new System.Drawing.Size(35, 16);
            this.radioOK.TabIndex = 10;
            this.radioOK.TabStop = true;
            this.radioOK.Text = "OK";
            this.radioOK.UseVisualStyleBackColor = true;
            // 
            // radioNG
            // 
            this.radioNG.AutoSize = true;
            this.radioNG.Location = new System.Drawing.Point(125, 280);
            this.radioNG.Name = "radioNG";
            this.radioNG.Size = new System.Drawing.Size(35, 16);
            this.radioNG.TabIndex = 11;
            this.radioNG.Text = "NG";
            this.radioNG.UseVisualStyleBackColor = true;
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(36, 314);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(41, 12);
            this.label5.TabIndex = 12;
            this.label5.Text = "设备ID";
            // 
            // txtDeviceId
            // 
            this.txtDeviceId.Location = new System.Drawing.Point(83, 305);
            this.txtDeviceId.Name = "txtDeviceId";
            this.txtDeviceId.Size = new System.Drawing.Size(187, 21);
            this.txtDeviceId.TabIndex = 13;
            this.txtDeviceId.Text = "1";
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.Location = new System.Drawing.Point(48, 341);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(29, 12);
            this.label6.TabIndex = 14;
            this.label6.Text = "工号";
            // 
            // txtWorkerId
            // 
            this.txtWorkerId.Location = new System.Drawing.Point(83, 338);
            this.txtWorkerId.Name = "txtWorkerId";
            this.txtWorkerId.Size = new System.Drawing.Size(187, 21);
            this.txtWorkerId.TabIndex = 15;
            this.txtWorkerId.Text = "1";
            // 
            // label7
            // 
            this.label7.AutoSize = true;
            this.label7.Location = new System.Drawing.Point(48, 371);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(29, 12);
            this.label7.TabIndex = 16;
            this.label7.Text = "班次";
            // 
            // txtShift
            // 
            this.txtShift.Location = new System.Drawing.Point(83, 368);
            this.txtShift.Name = "txtShift";
            this.txtShift.Size = new System.Drawing.Size(187, 21);
            this.txtShift.TabIndex = 17;
            this.txtShift.Text = "1";
            // 
            // btnGetChildrenInfo
            // 
            this.btnGetChildrenInfo.Location = new System.Drawing.Point(276, 103);
            this.btnGetChildrenInfo.Name = "btnGetChildrenInfo";
            this.btnGetChildrenInfo.Size = new System.Drawing.Size(117, 23);
            this.btnGetChildrenInfo.TabIndex = 18;
            this.btnGetChildrenInfo.Text = "绑定结果验证";
            this.btnGetChildrenInfo.UseVisualStyleBackColor = true;
            this.btnGetChildrenInfo.Click += new System.EventHandler(this.btnGetChildrenInfo_Click);
            // 
            // label8
            // 
            this.label8.AutoSize = true;
            this.label8.Location = new System.Drawing.Point(276, 169);
            this.label8.Name = "label8";
            this.label8.Size = new System.Drawing.Size(65, 12);
            this.label8.TabIndex = 19;
            this.label8.Text = "新父亲条码";
            // 
            // txtNewParentCode
            // 
            this.txtNewParentCode.Location = new System.Drawing.Point(278, 184);
            this.txtNewParentCode.Name = "txtNewParentCode";
            this.txtNewParentCode.Size = new System.Drawing.Size(115, 21);
            this.txtNewParentCode.TabIndex = 20;
            // 
            // btnUpdateParent
            // 
            this.btnUpdateParent.Location = new System.Drawing.Point(278, 211);
            this.btnUpdateParent.Name = "btnUpdateParent";
            this.btnUpdateParent.Size = new System.Drawing.Size(115, 23);
            this.btnUpdateParent.TabIndex = 21;
            this.btnUpdateParent.Text = "更新父亲码";
            this.btnUpdateParent.UseVisualStyleBackColor = true;
            this.btnUpdateParent.Click += new System.EventHandler(this.btnUpdateParent_Click);
            // 
            // FormUploadGroupData
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.ClientSize = new System.Drawing.Size(651, 396);
            this.Controls.Add(this.btnUpdateParent);
            this.Controls.Add(this.txtNewParentCode);
            this.Controls.Add(this.label8);
            this.Controls.Add(this.btnGetChildrenInfo);
            this.Controls.Add(this.txtShift);
            this.Controls.Add(this.label7);
            this.Controls.Add(this.txtWorkerId);
            this.Controls.Add(this.label6);
            this.Controls.Add(this.txtDeviceId);
            this.Controls.Add(this.label5);
            this.Controls.Add(this.radioNG);
            this.Controls.Add(this.radioOK);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.txtReply);
            this.Controls.Add(this.btnUploadGroup);
            this.Controls.Add(this.btnGetChildrenCodes);
            this.Controls.Add(this.listChildrenCodes);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.btnGenParentCode);
            this.Controls.Add(this.txtParentCode);
            this.Controls.Add(this.label1);
            this.Name = "FormUploadGroupData";
            this.Text = "MES堆叠测试";
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.TextBox txtParentCode;
        private System.Windows.Forms.Button btnGenParentCode;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.ListBox listChildrenCodes;
        private System.Windows.Forms.Button btnGetChildrenCodes;
        private System.Windows.Forms.Button btnUploadGroup;
        private System.Windows.Forms.RichTextBox txtReply;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.RadioButton radioOK;
        private System.Windows.Forms.RadioButton radioNG;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.TextBox txtDeviceId;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.TextBox txtWorkerId;
        private System.Windows.Forms.Label label7;
        private System.Windows.Forms.TextBox txtShift;
        private System.Windows.Forms.Button btnGetChildrenInfo;
        private System.Windows.Forms.Label label8;
        private System.Windows.Forms.TextBox txtNewParentCode;
        private System.Windows.Forms.Button btnUpdateParent;
    }
}
