/*
 * Windows Forms dialog that collects a carrier, site account, rate file, effective date and
 * domestic or international rate type, then runs a UpsNegotiatedRateLoader as a modal dialog. The
 * Load handler adds the single carrier UPS and selects it, and each carrier change reloads the
 * account list from NegotiatedRateHelper. Load Rates stays disabled until the agreement box is
 * ticked. Clicking it checks the file path and date, disables both buttons, and relies on the
 * loader's OnCommandCompleted event to turn them back on and report the outcome.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace WeltaZo.Setup.Database.Import
{
    public class NegotiatedRatesImport : ImportForm
    {
        private IContainer components;
        protected List<Button> toggleItems;

        public NegotiatedRatesImport(string connectionString) : base(connectionString)
        {
            InitializeComponent();
            // Close and Load Rates are the controls switched off while a load runs and switched
            // back on when it ends.
            this.toggleItems = new List<Button>(new Button[] { this.CloseForm, this.LoadRates });
            // Filter uses the file dialog format of a description, a pipe, then a wildcard
            // pattern, so browsing is limited to .xls files.
            this.Filter = "UPS Negotiated Rate File (*.xls) |*.xls";
        }

        private void NegotiatedRatesImport_Load(object sender, EventArgs e)
        {
            CarrierList.Items.Add("UPS");
            // Changing SelectedIndex from -1 to 0 also raises SelectedIndexChanged, which calls
            // LoadAccounts.
            CarrierList.SelectedIndex = 0;
            LoadAccounts();
        }

        private void LoadAccounts()
        {
            NegotiatedRateHelper helper = new NegotiatedRateHelper(this.connectionString);
            // Accounts are looked up by the carrier's display text, so the list follows the
            // selected carrier; each item shows its Display property.
            AccountList.DataSource = helper.GetCarrierAccounts(CarrierList.Text);
            AccountList.DisplayMember = "Display";
        }

        public override void RateFileSelected(string path)
        {
            base.RateFileSelected(path);

            RateFile.Text = path;
        }

        private void IAgree_CheckedChanged(object sender, EventArgs e)
        {
            LoadRates.Enabled = this.IAgree.Checked;
        }

        private void LoadRates_Click(object sender, EventArgs e)
        {
            if (!File.Exists(RateFile.Text))
            {
                MessageBoxLauncher.Show(this, "Rate file not found", "Negotiated rates import");
                return;
            }
            // This check is what lets DateTime.Parse below run without a format error.
            if (!IsDate(EffectiveDate.Text))
            {
                MessageBoxLauncher.Show(this, "Effective date is required", "Negotiated rates import");
                return;
            }

            // The buttons stay off until the loader raises OnCommandCompleted, or the loader fails
            // to start.
            EnableButtons(this.toggleItems, false);
            try
            {
                using UpsNegotiatedRateLoader loader = new UpsNegotiatedRateLoader(
                    new UpsNegotiatedRateHelper(this.ConnectionString)
                    {
                        FileToLoad = RateFile.Text,
                        RateEffectiveDate = DateTime.Parse(EffectiveDate.Text),
                        SiteAccount = this.AccountList.SelectedItem as SiteAccount
                    },
                    this.GetNegotiatedRateType()
                );
                loader.OnCommandCompleted += new UpsNegotiatedRateLoader.CommandCompleted(executor_OnCommandCompleted);
                // ShowDialog blocks until the loader window closes, and the using statement then
                // disposes the loader.
                loader.ShowDialog(this);
            }
            catch (Exception ex)
            {
                EnableButtons(this.toggleItems, true);
                MessageBoxLauncher.Show(this, ex.Message, "Negotiated rate import error");
            }
        }

        private void executor_OnCommandCompleted(object sender, CommandEventArgs e)
        {
            // The buttons come back on for success and failure alike; on failure the message uses
            // the exception text when one is attached.
            EnableButtons(this.toggleItems, true);

            if (e.Success)
            {
                MessageBoxLauncher.Show(this, "Command completed successfully", this.Name);
            }
            else
            {
                if (e.Error != null)
                    MessageBoxLauncher.Show(this, e.Error.Message, this.Name);
                else
                    MessageBoxLauncher.Show(this, "Command completed with errors", this.Name);
            }
        }

        protected void CloseForm_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Domestic starts checked, so Domestic is returned unless the user picks International.
        /// </summary>
        private NegotiatedRateType GetNegotiatedRateType()
        {
            if (International.Checked)
            {
                return NegotiatedRateType.International;
            }
            else
            {
                return NegotiatedRateType.Domestic;
            }
        }

        private void BrowseForRateFile_Click_1(object sender, EventArgs e)
        {
            this.DoBrowseForRateFile();
        }

        private void CarrierList_SelectedIndexChanged(object sender, EventArgs e)
        {
            LoadAccounts();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        protected Button CloseForm;
        protected Button LoadRates;
        protected Label label4;
        protected CheckBox IAgree;
        protected Button BrowseForRateFile;
        protected TextBox RateFile;
        protected Label label11;
        protected ComboBox CarrierList;
        protected Label label1;
        protected TextBox EffectiveDate;
        protected Label label3;
        protected RadioButton International;
        protected RadioButton Domestic;
        protected GroupBox groupBox1;
        protected ComboBox AccountList;
        protected Label label2;

        /// <summary>
        /// Designer setup: Load Rates starts disabled and Domestic starts checked, and the
        /// agreement box and GetNegotiatedRateType depend on both starting states.
        /// </summary>
        private void InitializeComponent()
        {
            this.CloseForm = new System.Windows.Forms.Button();
            this.LoadRates = new System.Windows.Forms.Button();
            this.label4 = new System.Windows.Forms.Label();
            this.IAgree = new System.Windows.Forms.CheckBox();
            this.BrowseForRateFile = new System.Windows.Forms.Button();
            this.RateFile = new System.Windows.Forms.TextBox();
            this.label11 = new System.Windows.Forms.Label();
            this.CarrierList = new System.Windows.Forms.ComboBox();
            this.label1 = new System.Windows.Forms.Label();
            this.EffectiveDate = new System.Windows.Forms.TextBox();
            this.label3 = new System.Windows.Forms.Label();
            this.International = new System.Windows.Forms.RadioButton();
            this.Domestic = new System.Windows.Forms.RadioButton();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.AccountList = new System.Windows.Forms.ComboBox();
            this.label2 = new System.Windows.Forms.Label();
            this.groupBox1.SuspendLayout();
            this.SuspendLayout();
            // 
            // CloseForm
            // 
            this.CloseForm.Location = new System.Drawing.Point(336, 352);
            this.CloseForm.Name = "CloseForm";
            this.CloseForm.Size = new System.Drawing.Size(75, 23);
            this.CloseForm.TabIndex = 25;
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
            this.LoadRates.TabIndex = 24;
            this.LoadRates.Text = "&Load Rates";
            this.LoadRates.UseVisualStyleBackColor = true;
            this.LoadRates.Click += new System.EventHandler(this.LoadRates_Click);
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label4.Location = new System.Drawing.Point(15, 279);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(551, 13);
            this.label4.TabIndex = 26;
            this.label4.Text = "WeltaZo is not responsible for the accuracy or completeness of externally" +
    " provided rates.";
            // 
            // IAgree
            // 
            this.IAgree.AutoSize = true;
            this.IAgree.Location = new System.Drawing.Point(110, 308);
            this.IAgree.Name = "IAgree";
            this.IAgree.Size = new System.Drawing.Size(169, 17);
            this.IAgree.TabIndex = 23;
            this.IAgree.Text = "I agree, continue loading rates";
            this.IAgree.UseVisualStyleBackColor = true;
            this.IAgree.CheckedChanged += new System.EventHandler(this.IAgree_CheckedChanged);
            // 
            // BrowseForRateFile
            // 
            this.BrowseForRateFile.Location = new System.Drawing.Point(457, 72);
            this.BrowseForRateFile.Name = "BrowseForRateFile";
            this.BrowseForRateFile.Size = new System.Drawing.Size(75, 23);
            this.BrowseForRateFile.TabIndex = 28;
            this.BrowseForRateFile.Text = "&Browse...";
            this.BrowseForRateFile.UseVisualStyleBackColor = true;
            this.BrowseForRateFile.Click += new System.EventHandler(this.BrowseForRateFile_Click_1);
            // 
            // RateFile
            // 
            this.RateFile.Location = new System.Drawing.Point(110, 75);
            this.RateFile.Name = "RateFile";
            this.RateFile.Size = new System.Drawing.Size(341, 20);
            this.RateFile.TabIndex = 27;
            // 
            // label11
            // 
            this.label11.AutoSize = true;
            this.label11.Location = new System.Drawing.Point(12, 75);
            this.label11.Name = "label11";
            this.label11.Size = new System.Drawing.Size(49, 13);
            this.label11.TabIndex = 29;
            this.label11.Text = "Rate File";
            // 
            // CarrierList
            // 
            this.CarrierList.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.CarrierList.FormattingEnabled = true;
            this.CarrierList.Location = new System.Drawing.Point(110, 16);
            this.CarrierList.Name = "CarrierList";
            this.CarrierList.Size = new System.Drawing.Size(422, 21);
            this.CarrierList.TabIndex = 30;
            this.CarrierList.SelectedIndexChanged += new System.EventHandler(this.CarrierList_SelectedIndexChanged);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(12, 22);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(37, 13);
            this.label1.TabIndex = 31;
            this.label1.Text = "Carrier";
            // 
            // EffectiveDate
            // 
            this.EffectiveDate.Location = new System.Drawing.Point(110, 114);
            this.EffectiveDate.Name = "EffectiveDate";
            this.EffectiveDate.Size = new System.Drawing.Size(422, 20);
            this.EffectiveDate.TabIndex = 32;
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(15, 114);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(75, 13);
            this.label3.TabIndex = 34;
            this.label3.Text = "Effective Date";
            // 
            // International
            // 
            this.International.AutoSize = true;
            this.International.Location = new System.Drawing.Point(92, 51);
            this.International.Name = "International";
            this.International.Size = new System.Drawing.Size(127, 17);
            this.International.TabIndex = 1;
            this.International.Text = "International Services";
            this.International.UseVisualStyleBackColor = true;
            // 
            // Domestic
            // 
            this.Domestic.AutoSize = true;
            this.Domestic.Checked = true;
            this.Domestic.Location = new System.Drawing.Point(92, 25);
            this.Domestic.Name = "Domestic";
            this.Domestic.Size = new System.Drawing.Size(113, 17);
            this.Domestic.TabIndex = 0;
            this.Domestic.TabStop = true;
            this.Domestic.Text = "Domestic Services";
            this.Domestic.UseVisualStyleBackColor = true;
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.International);
            this.groupBox1.Controls.Add(this.Domestic);
            this.groupBox1.Location = new System.Drawing.Point(19, 153);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(392, 118);
            this.groupBox1.TabIndex = 35;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Rate file contains rates for:";
            // 
            // AccountList
            // 
            this.AccountList.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.AccountList.FormattingEnabled = true;
            this.AccountList.Location = new System.Drawing.Point(111, 45);
            this.AccountList.Name = "AccountList";
            this.AccountList.Size = new System.Drawing.Size(421, 21);
            this.AccountList.TabIndex = 36;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(13, 51);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(47, 13);
            this.label2.TabIndex = 37;
            this.label2.Text = "Account";
            // 
            // NegotiatedRatesImport
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(577, 387);
            this.Controls.Add(this.AccountList);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.EffectiveDate);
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
            this.Name = "NegotiatedRatesImport";
            this.Text = "NegotiatedRatesImport";
            this.Load += new System.EventHandler(this.NegotiatedRatesImport_Load);
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
    }
}
