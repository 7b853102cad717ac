/*
 * Window that loads carrier rate CSV files from a chosen folder into the database. Opening the
 * form fills the account list. The user picks a folder, enters an effective date and must tick the
 * agreement box before Load Files is enabled. Load Files stores the account, its site account ID
 * and the date in PITHelper's static state, then scans the folder through Manager. It then loads
 * every file type in one transaction through PITDataLoader. Any failure inside that transaction
 * rolls all of it back and shows the error text.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Drawing;
using System.Windows.Forms;
using System.Data.SqlClient;

namespace WeltaZo.Setup.Database.Import
{
    public class PITDataImporter : ImportForm
    {
        private List<Button> toggleItems;
        protected ComboBox AccountList;
        protected Label label2;
        protected TextBox EffectiveDate;
        protected Label label3;
        protected Button BrowseForRateFile;
        protected TextBox RateFile;
        protected Label label11;
        protected Button CloseForm;
        protected Button LoadRates;
        protected Label label4;
        protected CheckBox IAgree;
        protected Button b;
        private PITDataLoader loader;
        private string path = string.Empty;

        public PITDataImporter()
        {
            InitializeComponent();

        }

        public PITDataImporter(string connectionString)
            : base(connectionString)
        {

            InitializeComponent();
            this.toggleItems = new List<Button>(new Button[] { this.CloseForm, this.b });
            // PITHelper.ConStr must be set here, before any load runs. Factory and PITHelper open
            // their connections from it.
            PITHelper.ConStr = ConnectionString;
        }

        void PITDataImporter_Load(object sender, EventArgs e)
        {
            // Carrier info is set before the accounts are read. Only the account keys go into the
            // dropdown; GetSiteAccountID later maps the chosen key back to its value.
            PITHelper.SetCarrierInfo();
            List<string> accounts = new List<string>();

            foreach (string key in PITHelper.GetAccounts().Keys)
            {
                accounts.Add(key);
            }

            this.AccountList.DataSource = accounts;

        }

        private void BrowseForRateFile_Click(object sender, EventArgs e)
        {
            // A folder is chosen, not a file, and every CSV in it is scanned later. Cancel keeps
            // the earlier path. The path text box is disabled, so this handler is the only way to
            // set path.
            FolderBrowserDialog dlg = new FolderBrowserDialog();
            dlg.ShowNewFolderButton = false;
            if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.Cancel) return;
            try
            {
                path = dlg.SelectedPath;

                this.RateFile.Text = path;
            }
            catch (Exception)
            {
                MessageBoxLauncher.Show(this, "Error opening file", "File Error", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }

        }

        private void LoadRates_Click(object sender, EventArgs e)
        {
            // Each click creates a new loader with its own connection.
            loader = new PITDataLoader(this.ConnectionString);
            // The date parses with the current culture. Unparsable text stops here with a message,
            // before any database work starts.
            DateTime effectiveDate;
            if (!DateTime.TryParse(this.EffectiveDate.Text.Trim(), out effectiveDate))
            {
                MessageBoxLauncher.Show(this, "Effective date is required");
                return;
            }
            PITHelper.EffectiveDate = effectiveDate;
            // Only the browse button sets path, so this check catches a click before any folder
            // was chosen.
            if (string.IsNullOrEmpty(path))
            {
                MessageBoxLauncher.Show(this, "Import path is required");
                return;
            }
            // The selected item is the account key. Its mapped value becomes SiteAccountID, which
            // every accessorial and rate row carries.
            PITHelper.AccountNumber = AccountList.SelectedItem.ToString();
            PITHelper.SiteAccountID = GetSiteAccountID(AccountList.SelectedItem.ToString());
            // Scanning the folder and creating the temp table both run before the transaction
            // opens, so they are outside the catch in LoopFiles.
            Manager.GetFiles(path);
            PITHelper.CreateTmpTable();
            LoopFiles();
        }

        private void LoopFiles()
        {
            // One transaction covers the two update commands and every file load, so nothing is
            // kept unless all of them succeed.
            loader.BeginTransaction();
            try
            {
                loader.ExecuteCommand(PITHelper.UpdateSpecialServiceRates());
                loader.ExecuteCommand(PITHelper.UpdateNegRates());
                foreach (string fileType in Manager.Files)
                {
                    LoadData(fileType);
                }
                loader.CommitTransaction();
                MessageBoxLauncher.Show(this, "Import Completed Successfully", "Import", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
            }
            catch (Exception ex)
            {
                // The loader methods already roll back before rethrowing. This second call then
                // does nothing, because the loader rolls back at most once.
                loader.RollbackTransaction();
                MessageBoxLauncher.Show(this, "Import aborted: " + ex.Message);
            }
        }

        private void LoadData(string fileType)
        {
            // For each file of this type, every builder reads the same CSV path and returns rows
            // shaped like its destination table. Those rows are then bulk copied into the table.
            List<DataFile> dataFileList = Manager.GetFileList(fileType);
            foreach (var file in dataFileList)
            {                
                DBInfo info = Factory.GetTable(file.FileType);
                for (int i = 0; i < info.TableNames.Count; i += 1)
                {
                    loader.Load(info.TableNames[i], info.Tables[i].GetTable(info.TableNames[i], Path.Combine(path, Manager.MakeFullFileName(file)), PITHelper.GetOriginZip(), PITHelper.CarrierServiceID));

                    // Each routing table gets a follow-up command from PITHelper right after its
                    // load, inside the same transaction.
                    if (info.TableNames[i].Equals("tmp_RoutePIT") || info.TableNames[i].Equals("tmp_Zones") )
                    {
                        loader.ExecuteCommand(PITHelper.UpdateTable(info.TableNames[i]));
                    }
                }

            }
        }


        private string GetCarrierServiceID(string serviceType)
        {
            return Manager.Accessorials.Find(a => a.AccessorialName.Equals("")).CarrierServiceID.ToString();
        }

        private string GetSiteAccountID(string id)
        {
            // Searches the accounts by key and returns the first match's value. No match throws,
            // which stops the click before any file is read.
            foreach (KeyValuePair<string, string> item in PITHelper.GetAccounts())
            {
                if (item.Key.Equals(id))
                {
                    return item.Value;
                }
            }

            throw new Exception("");
        }

        private void CloseForm_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        private void IAgree_CheckedChanged_1(object sender, EventArgs e)
        {
            // The designer creates Load Files disabled, and it stays enabled only while the
            // agreement box is ticked.
            this.LoadRates.Enabled = IAgree.Checked;
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// 
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.AccountList = new System.Windows.Forms.ComboBox();
            this.label2 = new System.Windows.Forms.Label();
            this.EffectiveDate = new System.Windows.Forms.TextBox();
            this.label3 = new System.Windows.Forms.Label();
            this.BrowseForRateFile = new System.Windows.Forms.Button();
            this.RateFile = new System.Windows.Forms.TextBox();
            this.label11 = new System.Windows.Forms.Label();
            this.CloseForm = new System.Windows.Forms.Button();
            this.LoadRates = new System.Windows.Forms.Button();
            this.label4 = new System.Windows.Forms.Label();
            this.IAgree = new System.Windows.Forms.CheckBox();
            this.SuspendLayout();
            // 
            // AccountList
            // 
            this.AccountList.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.AccountList.FormattingEnabled = true;
            this.AccountList.Location = new System.Drawing.Point(115, 31);
            this.AccountList.Name = "AccountList";
            this.AccountList.Size = new System.Drawing.Size(421, 21);
            this.AccountList.TabIndex = 47;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(17, 35);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(47, 13);
            this.label2.TabIndex = 48;
            this.label2.Text = "Account";
            // 
            // EffectiveDate
            // 
            this.EffectiveDate.Location = new System.Drawing.Point(114, 92);
            this.EffectiveDate.Name = "EffectiveDate";
            this.EffectiveDate.Size = new System.Drawing.Size(422, 20);
            this.EffectiveDate.TabIndex = 45;
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(19, 96);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(75, 13);
            this.label3.TabIndex = 46;
            this.label3.Text = "Effective Date";
            // 
            // BrowseForRateFile
            // 
            this.BrowseForRateFile.Location = new System.Drawing.Point(461, 61);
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
            this.RateFile.Location = new System.Drawing.Point(114, 62);
            this.RateFile.Name = "RateFile";
            this.RateFile.Size = new System.Drawing.Size(341, 20);
            this.RateFile.TabIndex = 42;
            // 
            // label11
            // 
            this.label11.AutoSize = true;
            this.label11.Location = new System.Drawing.Point(16, 66);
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
            this.LoadRates.Location = new System.Drawing.Point(256, 215);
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
            this.label4.Location = new System.Drawing.Point(16, 142);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(551, 13);
            this.label4.TabIndex = 41;
            this.label4.Text = "WeltaZo is not responsible for the accuracy or completeness of externally p" +
                "rovided rates.";
            // 
            // IAgree
            // 
            this.IAgree.AutoSize = true;
            this.IAgree.Location = new System.Drawing.Point(111, 171);
            this.IAgree.Name = "IAgree";
            this.IAgree.Size = new System.Drawing.Size(169, 17);
            this.IAgree.TabIndex = 38;
            this.IAgree.Text = "I agree, continue loading rates";
            this.IAgree.UseVisualStyleBackColor = true;
            this.IAgree.CheckedChanged += new System.EventHandler(this.IAgree_CheckedChanged_1);
            // 
            // PITDataImporter
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(583, 266);
            this.Controls.Add(this.AccountList);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.EffectiveDate);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.BrowseForRateFile);
            this.Controls.Add(this.RateFile);
            this.Controls.Add(this.label11);
            this.Controls.Add(this.CloseForm);
            this.Controls.Add(this.LoadRates);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.IAgree);
            this.Name = "PITDataImporter";
            this.Text = "PIT Data Importer";
            this.Load += new System.EventHandler(this.PITDataImporter_Load);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
    }
}
