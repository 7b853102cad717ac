namespace WeltaZo.Setup.Database.Import
{
    partial class GenericSpecialServiceFeeEditorChild
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.label1 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.SpecialServiceName = new System.Windows.Forms.Label();
            this.ServiceCode = new System.Windows.Forms.Label();
            this.CarrierAbbreviation = new System.Windows.Forms.Label();
            this.AppliesTo = new System.Windows.Forms.Label();
            this.label5 = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.label6 = new System.Windows.Forms.Label();
            this.ChargeFee = new System.Windows.Forms.TextBox();
            this.MinimumCharge = new System.Windows.Forms.TextBox();
            this.label7 = new System.Windows.Forms.Label();
            this.MaximumCharge = new System.Windows.Forms.TextBox();
            this.label8 = new System.Windows.Forms.Label();
            this.CloseCancelForm = new System.Windows.Forms.Button();
            this.Save = new System.Windows.Forms.Button();
            this.EffectiveDate = new System.Windows.Forms.Label();
            this.ExpirationDate = new System.Windows.Forms.Label();
            this.ChargeTypeList = new System.Windows.Forms.ComboBox();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(35, 10);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(37, 13);
            this.label1.TabIndex = 0;
            this.label1.Text = "Carrier";
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(35, 60);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(81, 13);
            this.label3.TabIndex = 54;
            this.label3.Text = "Special Service";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(35, 35);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(43, 13);
            this.label2.TabIndex = 53;
            this.label2.Text = "Service";
            // 
            // SpecialServiceName
            // 
            this.SpecialServiceName.AutoSize = true;
            this.SpecialServiceName.Location = new System.Drawing.Point(145, 60);
            this.SpecialServiceName.Name = "SpecialServiceName";
            this.SpecialServiceName.Size = new System.Drawing.Size(81, 13);
            this.SpecialServiceName.TabIndex = 57;
            this.SpecialServiceName.Text = "Special Service";
            this.SpecialServiceName.UseMnemonic = false;
            // 
            // ServiceCode
            // 
            this.ServiceCode.AutoSize = true;
            this.ServiceCode.Location = new System.Drawing.Point(145, 35);
            this.ServiceCode.Name = "ServiceCode";
            this.ServiceCode.Size = new System.Drawing.Size(43, 13);
            this.ServiceCode.TabIndex = 56;
            this.ServiceCode.Text = "Service";
            this.ServiceCode.UseMnemonic = false;
            // 
            // CarrierAbbreviation
            // 
            this.CarrierAbbreviation.AutoSize = true;
            this.CarrierAbbreviation.Location = new System.Drawing.Point(145, 10);
            this.CarrierAbbreviation.Name = "CarrierAbbreviation";
            this.CarrierAbbreviation.Size = new System.Drawing.Size(37, 13);
            this.CarrierAbbreviation.TabIndex = 55;
            this.CarrierAbbreviation.Text = "Carrier";
            this.CarrierAbbreviation.UseMnemonic = false;
            // 
            // AppliesTo
            // 
            this.AppliesTo.AutoSize = true;
            this.AppliesTo.Location = new System.Drawing.Point(145, 85);
            this.AppliesTo.Name = "AppliesTo";
            this.AppliesTo.Size = new System.Drawing.Size(57, 13);
            this.AppliesTo.TabIndex = 60;
            this.AppliesTo.Text = "Applies To";
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(35, 111);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(68, 13);
            this.label5.TabIndex = 59;
            this.label5.Text = "Charge Type";
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(35, 85);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(57, 13);
            this.label4.TabIndex = 58;
            this.label4.Text = "Applies To";
            // 
            // label6
            // 
            this.label6.Location = new System.Drawing.Point(35, 160);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(100, 13);
            this.label6.TabIndex = 62;
            this.label6.Text = "Charge Fee";
            this.label6.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // ChargeFee
            // 
            this.ChargeFee.Location = new System.Drawing.Point(35, 180);
            this.ChargeFee.Name = "ChargeFee";
            this.ChargeFee.Size = new System.Drawing.Size(100, 20);
            this.ChargeFee.TabIndex = 63;
            this.ChargeFee.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.ChargeFee.TextChanged += new System.EventHandler(this.ChargeFee_TextChanged);
            // 
            // MinimumCharge
            // 
            this.MinimumCharge.Location = new System.Drawing.Point(190, 180);
            this.MinimumCharge.Name = "MinimumCharge";
            this.MinimumCharge.Size = new System.Drawing.Size(100, 20);
            this.MinimumCharge.TabIndex = 65;
            this.MinimumCharge.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.MinimumCharge.TextChanged += new System.EventHandler(this.MinimumCharge_TextChanged);
            // 
            // label7
            // 
            this.label7.Location = new System.Drawing.Point(190, 160);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(100, 13);
            this.label7.TabIndex = 64;
            this.label7.Text = "Minimum Charge";
            this.label7.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // MaximumCharge
            // 
            this.MaximumCharge.Location = new System.Drawing.Point(345, 180);
            this.MaximumCharge.Name = "MaximumCharge";
            this.MaximumCharge.Size = new System.Drawing.Size(100, 20);
            this.MaximumCharge.TabIndex = 67;
            this.MaximumCharge.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.MaximumCharge.TextChanged += new System.EventHandler(this.MaximumCharge_TextChanged);
            // 
            // label8
            // 
            this.label8.Location = new System.Drawing.Point(345, 160);
            this.label8.Name = "label8";
            this.label8.Size = new System.Drawing.Size(100, 13);
            this.label8.TabIndex = 66;
            this.label8.Text = "Maximum Charge";
            this.label8.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // CloseCancelForm
            // 
            this.CloseCancelForm.Location = new System.Drawing.Point(380, 225);
            this.CloseCancelForm.Name = "CloseCancelForm";
            this.CloseCancelForm.Size = new System.Drawing.Size(75, 23);
            this.CloseCancelForm.TabIndex = 68;
            this.CloseCancelForm.Text = "&Close";
            this.CloseCancelForm.UseVisualStyleBackColor = true;
            this.CloseCancelForm.Click += new System.EventHandler(this.CloseCancelForm_Click);
            // 
            // Save
            // 
            this.Save.Enabled = false;
            this.Save.Location = new System.Drawing.Point(280, 225);
            this.Save.Name = "Save";
            this.Save.Size = new System.Drawing.Size(75, 23);
            this.Save.TabIndex = 69;
            this.Save.Text = "&Save";
            this.Save.UseVisualStyleBackColor = true;
            this.Save.Click += new System.EventHandler(this.Save_Click);
            // 
            // EffectiveDate
            // 
            this.EffectiveDate.AutoSize = true;
            this.EffectiveDate.Location = new System.Drawing.Point(315, 85);
            this.EffectiveDate.Name = "EffectiveDate";
            this.EffectiveDate.Size = new System.Drawing.Size(134, 13);
            this.EffectiveDate.TabIndex = 70;
            this.EffectiveDate.Text = "Effective Date (Not Visible)";
            this.EffectiveDate.Visible = false;
            // 
            // ExpirationDate
            // 
            this.ExpirationDate.AutoSize = true;
            this.ExpirationDate.Location = new System.Drawing.Point(315, 110);
            this.ExpirationDate.Name = "ExpirationDate";
            this.ExpirationDate.Size = new System.Drawing.Size(138, 13);
            this.ExpirationDate.TabIndex = 71;
            this.ExpirationDate.Text = "Expiration Date (Not Visible)";
            this.ExpirationDate.Visible = false;
            // 
            // ChargeTypeList
            // 
            this.ChargeTypeList.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.ChargeTypeList.FormattingEnabled = true;
            this.ChargeTypeList.Location = new System.Drawing.Point(148, 111);
            this.ChargeTypeList.Name = "ChargeTypeList";
            this.ChargeTypeList.Size = new System.Drawing.Size(121, 21);
            this.ChargeTypeList.TabIndex = 72;
            this.ChargeTypeList.SelectedIndexChanged += new System.EventHandler(this.ChargeTypeList_SelectedIndexChanged);
            // 
            // GenericSpecialServiceFeeEditorChild
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(494, 272);
            this.Controls.Add(this.ChargeTypeList);
            this.Controls.Add(this.ExpirationDate);
            this.Controls.Add(this.EffectiveDate);
            this.Controls.Add(this.Save);
            this.Controls.Add(this.CloseCancelForm);
            this.Controls.Add(this.MaximumCharge);
            this.Controls.Add(this.label8);
            this.Controls.Add(this.MinimumCharge);
            this.Controls.Add(this.label7);
            this.Controls.Add(this.ChargeFee);
            this.Controls.Add(this.label6);
            this.Controls.Add(this.AppliesTo);
            this.Controls.Add(this.label5);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.SpecialServiceName);
            this.Controls.Add(this.ServiceCode);
            this.Controls.Add(this.CarrierAbbreviation);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label1);
            this.Name = "GenericSpecialServiceFeeEditorChild";
            this.Text = "Generic Carrier Special Service Fee Editor";
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Label label1;
        protected System.Windows.Forms.Label label3;
        protected System.Windows.Forms.Label label2;
        protected System.Windows.Forms.Label SpecialServiceName;
        protected System.Windows.Forms.Label ServiceCode;
        private System.Windows.Forms.Label CarrierAbbreviation;
        protected System.Windows.Forms.Label AppliesTo;
        protected System.Windows.Forms.Label label5;
        protected System.Windows.Forms.Label label4;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.TextBox ChargeFee;
        private System.Windows.Forms.TextBox MinimumCharge;
        private System.Windows.Forms.Label label7;
        private System.Windows.Forms.TextBox MaximumCharge;
        private System.Windows.Forms.Label label8;
        private System.Windows.Forms.Button CloseCancelForm;
        private System.Windows.Forms.Button Save;
        private System.Windows.Forms.Label EffectiveDate;
        private System.Windows.Forms.Label ExpirationDate;
        private System.Windows.Forms.ComboBox ChargeTypeList;
    }
}
