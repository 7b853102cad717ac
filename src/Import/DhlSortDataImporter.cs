/*
 * Gives a form for loading one DHL eCommerce sort code CSV file into the database. Browsing goes
 * through the base form, whose selection callback this form extends so that it shows the path. The
 * Load button stays disabled until the agreement box is ticked. It then checks that FilePath
 * exists and runs a DhlSortCodeLoader modally, whose completion event re-enables the buttons and
 * reports the result.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Windows.Forms;

namespace WeltaZo.Setup.Database.Import
{
    public class DhlSortDataImporter : ImportForm
    {
        protected List<Button> toggleItems;
        private IContainer components;
        protected Button BrowseForRateFile;
        protected TextBox RateFile;
        protected Label label11;
        protected Button CloseForm;
        protected Button LoadRates;
        protected Label label4;
        protected CheckBox IAgree;

        /// <summary>
        /// Sets up only the controls; Filter and toggleItems are set only by the other constructor.
        /// </summary>
        public DhlSortDataImporter()
        {
            InitializeComponent();
        }

        public DhlSortDataImporter(string connectionString) : base(connectionString)
        {
            InitializeComponent();
            Filter = "DHL eCommerce Sort Code Data File (*.csv) | *.csv;";
            toggleItems = new List<Button> { CloseForm, LoadRates };
        }

        protected override string Title
        {
            get { return "Select a DHL eCommerce Sort Code Data File"; }
        }

        private void BrowseForRateFile_Click(object sender, EventArgs e)
        {
            DoBrowseForRateFile();
        }

        /// <summary>
        /// Calls the base first, then shows the path in RateFile, which is disabled so it can only
        /// be filled this way.
        /// </summary>
        public override void RateFileSelected(string path)
        {
            base.RateFileSelected(path);

            RateFile.Text = path;
        }

        /// <summary>
        /// Wired to Click rather than CheckedChanged; the box has already toggled when this runs,
        /// so Checked holds the new state.
        /// </summary>
        private void IAgree_Click(object sender, EventArgs e)
        {
            LoadRates.Enabled = IAgree.Checked;
        }

        private void CloseForm_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void LoadRates_Click(object sender, EventArgs e)
        {
            if (!File.Exists(FilePath))
            {
                MessageBoxLauncher.Show(this, "Rate file not found", Name);
                return;
            }
            // ShowDialog blocks until the loader closes, and the using declaration disposes the
            // loader when this handler returns.
            using var loader = new DhlSortCodeLoader(new FileInfo(FilePath), connectionString);
            loader.OnCommandCompleted += executor_OnCommandCompleted;
            loader.ShowDialog(this);
        }

        /// <summary>
        /// Captions use the form's Name, not its Text, and an error's message is shown on its own,
        /// with no added text.
        /// </summary>
        private void executor_OnCommandCompleted(object sender, CommandEventArgs e)
        {
            EnableButtons(toggleItems, true);

            if (!e.Success)
            {
                if (e.Error != null)
                {
                    MessageBoxLauncher.Show(this, e.Error.Message, Name);
                }
                else
                {
                    MessageBoxLauncher.Show(this, "Command completed with errors", Name);
                }
            }
            else
            {
                MessageBoxLauncher.Show(this, "Command completed successfully", Name);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.BrowseForRateFile = new System.Windows.Forms.Button();
            this.RateFile = new System.Windows.Forms.TextBox();
            this.label11 = new System.Windows.Forms.Label();
            this.CloseForm = new System.Windows.Forms.Button();
            this.LoadRates = new System.Windows.Forms.Button();
            this.label4 = new System.Windows.Forms.Label();
            this.IAgree = new System.Windows.Forms.CheckBox();
            this.SuspendLayout();
            // 
            // BrowseForRateFile
            // 
            this.BrowseForRateFile.Location = new System.Drawing.Point(449, 20);
            this.BrowseForRateFile.Name = "BrowseForRateFile";
            this.BrowseForRateFile.Size = new System.Drawing.Size(75, 23);
            this.BrowseForRateFile.TabIndex = 50;
            this.BrowseForRateFile.Text = "&Browse...";
            this.BrowseForRateFile.UseVisualStyleBackColor = true;
            this.BrowseForRateFile.Click += new System.EventHandler(this.BrowseForRateFile_Click);
            // 
            // RateFile
            // 
            this.RateFile.Enabled = false;
            this.RateFile.Location = new System.Drawing.Point(102, 21);
            this.RateFile.Name = "RateFile";
            this.RateFile.Size = new System.Drawing.Size(341, 20);
            this.RateFile.TabIndex = 49;
            // 
            // label11
            // 
            this.label11.AutoSize = true;
            this.label11.Location = new System.Drawing.Point(4, 25);
            this.label11.Name = "label11";
            this.label11.Size = new System.Drawing.Size(61, 13);
            this.label11.TabIndex = 51;
            this.label11.Text = "Import Path";
            // 
            // CloseForm
            // 
            this.CloseForm.Location = new System.Drawing.Point(325, 169);
            this.CloseForm.Name = "CloseForm";
            this.CloseForm.Size = new System.Drawing.Size(75, 23);
            this.CloseForm.TabIndex = 47;
            this.CloseForm.Text = "&Close";
            this.CloseForm.UseVisualStyleBackColor = true;
            this.CloseForm.Click += new System.EventHandler(this.CloseForm_Click);
            // 
            // LoadRates
            // 
            this.LoadRates.Enabled = false;
            this.LoadRates.Location = new System.Drawing.Point(213, 169);
            this.LoadRates.Name = "LoadRates";
            this.LoadRates.Size = new System.Drawing.Size(75, 23);
            this.LoadRates.TabIndex = 46;
            this.LoadRates.Text = "&Load Files";
            this.LoadRates.UseVisualStyleBackColor = true;
            this.LoadRates.Click += new System.EventHandler(this.LoadRates_Click);
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label4.Location = new System.Drawing.Point(4, 101);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(541, 13);
            this.label4.TabIndex = 48;
            this.label4.Text = "WeltaZo is not responsible for the accuracy or completeness of externally " +
    "provided data.";
            // 
            // IAgree
            // 
            this.IAgree.AutoSize = true;
            this.IAgree.Location = new System.Drawing.Point(99, 130);
            this.IAgree.Name = "IAgree";
            this.IAgree.Size = new System.Drawing.Size(143, 17);
            this.IAgree.TabIndex = 45;
            this.IAgree.Text = "I agree, continue loading";
            this.IAgree.UseVisualStyleBackColor = true;
            this.IAgree.Click += new System.EventHandler(this.IAgree_Click);
            // 
            // DhlSortDataImporter
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(553, 212);
            this.Controls.Add(this.BrowseForRateFile);
            this.Controls.Add(this.RateFile);
            this.Controls.Add(this.label11);
            this.Controls.Add(this.CloseForm);
            this.Controls.Add(this.LoadRates);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.IAgree);
            this.Name = "DhlSortDataImporter";
            this.Text = "DhlSortDataImporter";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
