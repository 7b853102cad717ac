namespace WeltaZo.Setup.Database.Import {
    partial class UpsBasicDDUImport {
        private System.ComponentModel.IContainer components = null;
        protected override void Dispose(bool disposing) {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent() {
            this.EffectiveDate = new System.Windows.Forms.TextBox();
            this.label3 = new System.Windows.Forms.Label();
            this.BrowseForRateFile = new System.Windows.Forms.Button();
            this.RateFile = new System.Windows.Forms.TextBox();
            this.label11 = new System.Windows.Forms.Label();
            this.CloseForm = new System.Windows.Forms.Button();
            this.LoadRates = new System.Windows.Forms.Button();
            this.label4 = new System.Windows.Forms.Label();
            this.IAgree = new System.Windows.Forms.CheckBox();
            this.label1 = new System.Windows.Forms.Label();
            this.comboBox1 = new System.Windows.Forms.ComboBox();
            this.SuspendLayout();
            // 
            // EffectiveDate
            // 
            this.EffectiveDate.Location = new System.Drawing.Point(114, 97);
            this.EffectiveDate.Name = "EffectiveDate";
            this.EffectiveDate.Size = new System.Drawing.Size(422, 20);
            this.EffectiveDate.TabIndex = 45;
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(19, 101);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(75, 13);
            this.label3.TabIndex = 46;
            this.label3.Text = "Effective Date";
            // 
            // BrowseForRateFile
            // 
            this.BrowseForRateFile.Location = new System.Drawing.Point(461, 66);
            this.BrowseForRateFile.Name = "BrowseForRateFile";
            this.BrowseForRateFile.Size = new System.Drawing.Size(75, 23);
            this.BrowseForRateFile.TabIndex = 43;
            this.BrowseForRateFile.Text = "&Browse...";
            this.BrowseForRateFile.UseVisualStyleBackColor = true;
            this.BrowseForRateFile.Click += new System.EventHandler(this.BrowseForRateFile_Click);
            // 
            // RateFile
            // 
            this.RateFile.Enabled = false;
            this.RateFile.Location = new System.Drawing.Point(114, 67);
            this.RateFile.Name = "RateFile";
            this.RateFile.Size = new System.Drawing.Size(341, 20);
            this.RateFile.TabIndex = 42;
            // 
            // label11
            // 
            this.label11.AutoSize = true;
            this.label11.Location = new System.Drawing.Point(16, 71);
            this.label11.Name = "label11";
            this.label11.Size = new System.Drawing.Size(61, 13);
            this.label11.TabIndex = 44;
            this.label11.Text = "Import Path";
            // 
            // CloseForm
            // 
            this.CloseForm.Location = new System.Drawing.Point(337, 215);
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
            this.LoadRates.Location = new System.Drawing.Point(225, 215);
            this.LoadRates.Name = "LoadRates";
            this.LoadRates.Size = new System.Drawing.Size(75, 23);
            this.LoadRates.TabIndex = 39;
            this.LoadRates.Text = "&Load Files";
            this.LoadRates.UseVisualStyleBackColor = true;
            this.LoadRates.Click += new System.EventHandler(this.LoadRates_Click);
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label4.Location = new System.Drawing.Point(16, 147);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(551, 13);
            this.label4.TabIndex = 41;
            this.label4.Text = "WeltaZo is not responsible for the accuracy or completeness of externally " +
    "provided rates.";
            // 
            // IAgree
            // 
            this.IAgree.AutoSize = true;
            this.IAgree.Location = new System.Drawing.Point(111, 176);
            this.IAgree.Name = "IAgree";
            this.IAgree.Size = new System.Drawing.Size(169, 17);
            this.IAgree.TabIndex = 38;
            this.IAgree.Text = "I agree, continue loading rates";
            this.IAgree.UseVisualStyleBackColor = true;
            this.IAgree.CheckedChanged += new System.EventHandler(this.IAgree_CheckedChanged_1);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(16, 40);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(50, 13);
            this.label1.TabIndex = 47;
            this.label1.Text = "File Type";
            // 
            // comboBox1
            // 
            this.comboBox1.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBox1.FormattingEnabled = true;
            this.comboBox1.Items.AddRange(new object[] {
            "Remote",
            "PoBox"});
            this.comboBox1.Location = new System.Drawing.Point(114, 37);
            this.comboBox1.Name = "comboBox1";
            this.comboBox1.Size = new System.Drawing.Size(341, 21);
            this.comboBox1.TabIndex = 48;
            // 
            // UpsBasicDDUImport
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(583, 266);
            this.Controls.Add(this.comboBox1);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.EffectiveDate);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.BrowseForRateFile);
            this.Controls.Add(this.RateFile);
            this.Controls.Add(this.label11);
            this.Controls.Add(this.CloseForm);
            this.Controls.Add(this.LoadRates);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.IAgree);
            this.Name = "UpsBasicDDUImport";
            this.Text = "Ups Basic DDU";
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        protected System.Windows.Forms.TextBox EffectiveDate;
        protected System.Windows.Forms.Label label3;
        protected System.Windows.Forms.Button BrowseForRateFile;
        protected System.Windows.Forms.TextBox RateFile;
        protected System.Windows.Forms.Label label11;
        protected System.Windows.Forms.Button CloseForm;
        protected System.Windows.Forms.Button LoadRates;
        protected System.Windows.Forms.Label label4;
        protected System.Windows.Forms.CheckBox IAgree;
        protected internal System.Windows.Forms.Label label1;
        private System.Windows.Forms.ComboBox comboBox1;

    }
}
