namespace WeltaZo.Setup.Database.Import
{
    partial class StandardFormatRateImport
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        protected System.Windows.Forms.ComboBox AccountList;
		protected System.Windows.Forms.Label label2;
		protected System.Windows.Forms.Label label3;
		protected System.Windows.Forms.ComboBox CarrierList;
		protected System.Windows.Forms.Label label1;
		protected System.Windows.Forms.Button BrowseForRateFile;
		protected System.Windows.Forms.TextBox RateFile;
		protected System.Windows.Forms.Label label11;
		protected System.Windows.Forms.Button CloseForm;
		protected System.Windows.Forms.Button LoadRates;
		protected System.Windows.Forms.Label label4;
		protected System.Windows.Forms.CheckBox IAgree;
		private System.Windows.Forms.DateTimePicker EffectiveDate;

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		/// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
		protected override void Dispose(bool disposing) {
            if (disposing && components != null) {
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
			this.AccountList = new System.Windows.Forms.ComboBox();
			this.label2 = new System.Windows.Forms.Label();
			this.label3 = new System.Windows.Forms.Label();
			this.CarrierList = new System.Windows.Forms.ComboBox();
			this.label1 = new System.Windows.Forms.Label();
			this.BrowseForRateFile = new System.Windows.Forms.Button();
			this.RateFile = new System.Windows.Forms.TextBox();
			this.label11 = new System.Windows.Forms.Label();
			this.CloseForm = new System.Windows.Forms.Button();
			this.LoadRates = new System.Windows.Forms.Button();
			this.label4 = new System.Windows.Forms.Label();
			this.IAgree = new System.Windows.Forms.CheckBox();
			this.EffectiveDate = new System.Windows.Forms.DateTimePicker();
			this.SuspendLayout();
			// 
			// AccountList
			// 
			this.AccountList.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.AccountList.FormattingEnabled = true;
			this.AccountList.Location = new System.Drawing.Point(111, 43);
			this.AccountList.Name = "AccountList";
			this.AccountList.Size = new System.Drawing.Size(421, 21);
			this.AccountList.TabIndex = 49;
			// 
			// label2
			// 
			this.label2.AutoSize = true;
			this.label2.Location = new System.Drawing.Point(13, 49);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(47, 13);
			this.label2.TabIndex = 50;
			this.label2.Text = "Account";
			// 
			// label3
			// 
			this.label3.AutoSize = true;
			this.label3.Location = new System.Drawing.Point(15, 112);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(75, 13);
			this.label3.TabIndex = 48;
			this.label3.Text = "Effective Date";
			// 
			// CarrierList
			// 
			this.CarrierList.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.CarrierList.FormattingEnabled = true;
			this.CarrierList.Location = new System.Drawing.Point(110, 14);
			this.CarrierList.Name = "CarrierList";
			this.CarrierList.Size = new System.Drawing.Size(422, 21);
			this.CarrierList.TabIndex = 45;
			this.CarrierList.SelectedIndexChanged += new System.EventHandler(this.CarrierList_SelectedIndexChanged);
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(12, 20);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(37, 13);
			this.label1.TabIndex = 46;
			this.label1.Text = "Carrier";
			// 
			// BrowseForRateFile
			// 
			this.BrowseForRateFile.Location = new System.Drawing.Point(457, 70);
			this.BrowseForRateFile.Name = "BrowseForRateFile";
			this.BrowseForRateFile.Size = new System.Drawing.Size(75, 23);
			this.BrowseForRateFile.TabIndex = 43;
			this.BrowseForRateFile.Text = "&Browse...";
			this.BrowseForRateFile.UseVisualStyleBackColor = true;
			this.BrowseForRateFile.Click += new System.EventHandler(this.BrowseForRateFile_Click);
			// 
			// RateFile
			// 
			this.RateFile.Location = new System.Drawing.Point(110, 73);
			this.RateFile.Name = "RateFile";
			this.RateFile.Size = new System.Drawing.Size(341, 20);
			this.RateFile.TabIndex = 42;
			// 
			// label11
			// 
			this.label11.AutoSize = true;
			this.label11.Location = new System.Drawing.Point(12, 73);
			this.label11.Name = "label11";
			this.label11.Size = new System.Drawing.Size(49, 13);
			this.label11.TabIndex = 44;
			this.label11.Text = "Rate File";
			// 
			// CloseForm
			// 
			this.CloseForm.Location = new System.Drawing.Point(336, 269);
			this.CloseForm.Name = "CloseForm";
			this.CloseForm.Size = new System.Drawing.Size(75, 23);
			this.CloseForm.TabIndex = 40;
			this.CloseForm.Text = "&Close";
			this.CloseForm.UseVisualStyleBackColor = true;
			this.CloseForm.Click += new System.EventHandler(this.CloseForm_Click);
			// 
			// LoadRates
			// 
			this.LoadRates.Enabled = false;
			this.LoadRates.Location = new System.Drawing.Point(255, 269);
			this.LoadRates.Name = "LoadRates";
			this.LoadRates.Size = new System.Drawing.Size(75, 23);
			this.LoadRates.TabIndex = 39;
			this.LoadRates.Text = "&Load Rates";
			this.LoadRates.UseVisualStyleBackColor = true;
			this.LoadRates.Click += new System.EventHandler(this.LoadRates_Click);
			// 
			// label4
			// 
			this.label4.AutoSize = true;
			this.label4.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.label4.Location = new System.Drawing.Point(15, 196);
			this.label4.Name = "label4";
			this.label4.Size = new System.Drawing.Size(551, 13);
			this.label4.TabIndex = 41;
			this.label4.Text = "WeltaZo is not responsible for the accuracy or completeness of externally" +
    " provided rates.";
			// 
			// IAgree
			// 
			this.IAgree.AutoSize = true;
			this.IAgree.Location = new System.Drawing.Point(110, 225);
			this.IAgree.Name = "IAgree";
			this.IAgree.Size = new System.Drawing.Size(169, 17);
			this.IAgree.TabIndex = 38;
			this.IAgree.Text = "I agree, continue loading rates";
			this.IAgree.UseVisualStyleBackColor = true;
			this.IAgree.CheckedChanged += new System.EventHandler(this.IAgree_CheckedChanged);
			// 
			// EffectiveDate
			// 
			this.EffectiveDate.Location = new System.Drawing.Point(110, 108);
			this.EffectiveDate.Name = "EffectiveDate";
			this.EffectiveDate.Size = new System.Drawing.Size(200, 20);
			this.EffectiveDate.TabIndex = 51;
			// 
			// StandardFormatRateImport
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(590, 313);
			this.Controls.Add(this.EffectiveDate);
			this.Controls.Add(this.AccountList);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.label3);
			this.Controls.Add(this.CarrierList);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.BrowseForRateFile);
			this.Controls.Add(this.RateFile);
			this.Controls.Add(this.label11);
			this.Controls.Add(this.CloseForm);
			this.Controls.Add(this.LoadRates);
			this.Controls.Add(this.label4);
			this.Controls.Add(this.IAgree);
			this.Name = "StandardFormatRateImport";
			this.Text = "Standard Format Rate Import";
			this.Load += new System.EventHandler(this.StandardFormatRateImport_Load);
			this.ResumeLayout(false);
			this.PerformLayout();

        }
        #endregion
    }
}
