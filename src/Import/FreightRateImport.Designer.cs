namespace WeltaZo.Setup.Database.Import
{
    partial class FreightRateImport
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

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FreightRateImport));
            this.BrowseForRateFile = new System.Windows.Forms.Button();
            this.RateFile = new System.Windows.Forms.TextBox();
            this.label11 = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.DestinationCountryList = new System.Windows.Forms.ComboBox();
            this.label2 = new System.Windows.Forms.Label();
            this.FreightCompanyName = new System.Windows.Forms.TextBox();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.LoadStagedRatesOnly = new System.Windows.Forms.RadioButton();
            this.StageAndLoad = new System.Windows.Forms.RadioButton();
            this.StageOnly = new System.Windows.Forms.RadioButton();
            this.EffectiveDate = new System.Windows.Forms.TextBox();
            this.label3 = new System.Windows.Forms.Label();
            this.IAgree = new System.Windows.Forms.CheckBox();
            this.label4 = new System.Windows.Forms.Label();
            this.CloseForm = new System.Windows.Forms.Button();
            this.LoadRates = new System.Windows.Forms.Button();
            this.ViewFormat = new System.Windows.Forms.Button();
            this.groupBox1.SuspendLayout();
            this.SuspendLayout();
            // 
            // BrowseForRateFile
            // 
            this.BrowseForRateFile.Location = new System.Drawing.Point(336, 22);
            this.BrowseForRateFile.Name = "BrowseForRateFile";
            this.BrowseForRateFile.Size = new System.Drawing.Size(75, 23);
            this.BrowseForRateFile.TabIndex = 1;
            this.BrowseForRateFile.Text = "&Browse...";
            this.BrowseForRateFile.UseVisualStyleBackColor = true;
            this.BrowseForRateFile.Click += new System.EventHandler(this.BrowseForRateFile_Click);
            // 
            // RateFile
            // 
            this.RateFile.Location = new System.Drawing.Point(110, 22);
            this.RateFile.Name = "RateFile";
            this.RateFile.Size = new System.Drawing.Size(219, 20);
            this.RateFile.TabIndex = 0;
            // 
            // label11
            // 
            this.label11.AutoSize = true;
            this.label11.Location = new System.Drawing.Point(12, 22);
            this.label11.Name = "label11";
            this.label11.Size = new System.Drawing.Size(49, 13);
            this.label11.TabIndex = 12;
            this.label11.Text = "Rate File";
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(12, 55);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(99, 13);
            this.label1.TabIndex = 14;
            this.label1.Text = "Destination Country";
            // 
            // DestinationCountryList
            // 
            this.DestinationCountryList.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.DestinationCountryList.FormattingEnabled = true;
            this.DestinationCountryList.Items.AddRange(new object[] {
            "United States",
            "Canada"});
            this.DestinationCountryList.Location = new System.Drawing.Point(110, 49);
            this.DestinationCountryList.Name = "DestinationCountryList";
            this.DestinationCountryList.Size = new System.Drawing.Size(219, 21);
            this.DestinationCountryList.TabIndex = 2;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(15, 83);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(86, 13);
            this.label2.TabIndex = 16;
            this.label2.Text = "Freight Company";
            // 
            // FreightCompanyName
            // 
            this.FreightCompanyName.Location = new System.Drawing.Point(110, 83);
            this.FreightCompanyName.Name = "FreightCompanyName";
            this.FreightCompanyName.Size = new System.Drawing.Size(219, 20);
            this.FreightCompanyName.TabIndex = 3;
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.LoadStagedRatesOnly);
            this.groupBox1.Controls.Add(this.StageAndLoad);
            this.groupBox1.Controls.Add(this.StageOnly);
            this.groupBox1.Location = new System.Drawing.Point(18, 158);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(311, 101);
            this.groupBox1.TabIndex = 5;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Import Options";
            // 
            // LoadStagedRatesOnly
            // 
            this.LoadStagedRatesOnly.AutoSize = true;
            this.LoadStagedRatesOnly.Location = new System.Drawing.Point(92, 45);
            this.LoadStagedRatesOnly.Name = "LoadStagedRatesOnly";
            this.LoadStagedRatesOnly.Size = new System.Drawing.Size(132, 17);
            this.LoadStagedRatesOnly.TabIndex = 1;
            this.LoadStagedRatesOnly.Text = "Load staged rates only";
            this.LoadStagedRatesOnly.UseVisualStyleBackColor = true;
            // 
            // StageAndLoad
            // 
            this.StageAndLoad.AutoSize = true;
            this.StageAndLoad.Checked = true;
            this.StageAndLoad.Location = new System.Drawing.Point(92, 68);
            this.StageAndLoad.Name = "StageAndLoad";
            this.StageAndLoad.Size = new System.Drawing.Size(155, 17);
            this.StageAndLoad.TabIndex = 2;
            this.StageAndLoad.TabStop = true;
            this.StageAndLoad.Text = "Stage and load freight rates";
            this.StageAndLoad.UseVisualStyleBackColor = true;
            // 
            // StageOnly
            // 
            this.StageOnly.AutoSize = true;
            this.StageOnly.Location = new System.Drawing.Point(92, 19);
            this.StageOnly.Name = "StageOnly";
            this.StageOnly.Size = new System.Drawing.Size(101, 17);
            this.StageOnly.TabIndex = 0;
            this.StageOnly.Text = "Stage rates only";
            this.StageOnly.UseVisualStyleBackColor = true;
            // 
            // EffectiveDate
            // 
            this.EffectiveDate.Location = new System.Drawing.Point(110, 118);
            this.EffectiveDate.Name = "EffectiveDate";
            this.EffectiveDate.Size = new System.Drawing.Size(219, 20);
            this.EffectiveDate.TabIndex = 4;
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(15, 118);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(75, 13);
            this.label3.TabIndex = 19;
            this.label3.Text = "Effective Date";
            // 
            // IAgree
            // 
            this.IAgree.AutoSize = true;
            this.IAgree.Location = new System.Drawing.Point(110, 308);
            this.IAgree.Name = "IAgree";
            this.IAgree.Size = new System.Drawing.Size(169, 17);
            this.IAgree.TabIndex = 6;
            this.IAgree.Text = "I agree, continue loading rates";
            this.IAgree.UseVisualStyleBackColor = true;
            this.IAgree.CheckedChanged += new System.EventHandler(this.IAgree_CheckedChanged);
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0);
            this.label4.Location = new System.Drawing.Point(15, 279);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(544, 13);
            this.label4.TabIndex = 22;
            this.label4.Text = "WeltaZo is not responsible for the accuracy or completeness of externally provided rates.";
            // 
            // CloseForm
            // 
            this.CloseForm.Location = new System.Drawing.Point(336, 352);
            this.CloseForm.Name = "CloseForm";
            this.CloseForm.Size = new System.Drawing.Size(75, 23);
            this.CloseForm.TabIndex = 8;
            this.CloseForm.Text = "&Close";
            this.CloseForm.UseVisualStyleBackColor = true;
            this.CloseForm.Click += new System.EventHandler(this.CloseForm_Click);
            // 
            // LoadRates
            // 
            this.LoadRates.Enabled = false;
            this.LoadRates.Location = new System.Drawing.Point(255, 352);
            this.LoadRates.Name = "LoadRates";
            this.LoadRates.Size = new System.Drawing.Size(75, 23);
            this.LoadRates.TabIndex = 7;
            this.LoadRates.Text = "&Load Rates";
            this.LoadRates.UseVisualStyleBackColor = true;
            this.LoadRates.Click += new System.EventHandler(this.LoadRates_Click);
            // 
            // ViewFormat
            // 
            this.ViewFormat.Location = new System.Drawing.Point(461, 22);
            this.ViewFormat.Name = "ViewFormat";
            this.ViewFormat.Size = new System.Drawing.Size(75, 23);
            this.ViewFormat.TabIndex = 23;
            this.ViewFormat.Text = "&View Format";
            this.ViewFormat.UseVisualStyleBackColor = true;
            this.ViewFormat.Click += new System.EventHandler(this.ViewFormat_Click);
            // 
            // FreightRateImport
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(577, 387);
            this.Controls.Add(this.ViewFormat);
            this.Controls.Add(this.CloseForm);
            this.Controls.Add(this.LoadRates);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.IAgree);
            this.Controls.Add(this.EffectiveDate);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.FreightCompanyName);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.DestinationCountryList);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.BrowseForRateFile);
            this.Controls.Add(this.RateFile);
            this.Controls.Add(this.label11);
            this.Icon = (System.Drawing.Icon)resources.GetObject("$this.Icon");
            this.Name = "FreightRateImport";
            this.Text = "Freight Rate Import";
            this.Load += new System.EventHandler(this.FreightRateImport_Load);
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.Button BrowseForRateFile;
        private System.Windows.Forms.TextBox RateFile;
        private System.Windows.Forms.Label label11;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.ComboBox DestinationCountryList;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.TextBox FreightCompanyName;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.RadioButton StageAndLoad;
        private System.Windows.Forms.RadioButton StageOnly;
        private System.Windows.Forms.TextBox EffectiveDate;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.CheckBox IAgree;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.RadioButton LoadStagedRatesOnly;
        private System.Windows.Forms.Button CloseForm;
        private System.Windows.Forms.Button LoadRates;
        private System.Windows.Forms.Button ViewFormat;
    }
}
