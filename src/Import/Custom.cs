/*
 * Gives a form where the user picks a folder of SQL scripts, says whether they are
 * gzip-compressed, may ask for the files to be deleted afterwards, and must tick an agreement box
 * before Run is enabled. Run checks the folder, wraps a CustomScriptDbCommand in a
 * CommandExecutor, shows the executor without blocking and starts it. The executor's completion
 * event then reports success or failure in a message box whose caption is built from the form
 * title.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Windows.Forms;

namespace WeltaZo.Setup.Database.Import
{
    public class Custom : ImportForm
    {
        protected List<Button> toggleItems;
        private IContainer components;
        protected Button BrowseForScriptFiles;
        protected TextBox InputFolder;
        protected Label label11;
        protected Button CloseForm;
        protected Button RunScripts;
        private CheckBox deleteScripts;
        protected Label label4;
        protected CheckBox IAgree;
        private RadioButton ZippedFiles;
        private RadioButton UnzippedFiles;

        public Custom(string connectionString) : base(connectionString)
        {
            InitializeComponent();
            toggleItems = new List<Button>(new [] { CloseForm, RunScripts });
            Filter = "WeltaZo Custom Scripts (*.sql) |*.sql";
        }

        /// <summary>
        /// Run starts disabled in the designer code, so ticking this box is the only path here that
        /// enables it; unticking disables it again.
        /// </summary>
        private void IAgree_CheckedChanged(object sender, EventArgs e)
        {
            RunScripts.Enabled = IAgree.Checked;
        }

        private void BrowseForScriptFiles_Click(object sender, EventArgs e)
        {
            var fb = new FolderBrowserDialog();
            if (fb.ShowDialog() == DialogResult.OK)
            {
                InputFolder.Text = fb.SelectedPath;
            }
        }
        
        /// <summary>
        /// A blank or whitespace path and a path that does not exist give the same error, and both
        /// return before any command is built.
        /// </summary>
        private void RunScripts_Click(object sender, EventArgs e)
        {
            if (string.IsNullOrWhiteSpace(InputFolder.Text))
            {
                MessageBoxLauncher.Show(this, "Folder does not exist.", "Folder Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            var inputDirectory = new DirectoryInfo(InputFolder.Text);

            if (!inputDirectory.Exists)
            {
                MessageBoxLauncher.Show(this, "Folder does not exist.", "Folder Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            // ZippedFiles is checked by default, so unless the user picks the other radio button
            // the command looks for *.sql.gz files.
            var format = ZippedFiles.Checked ? CustomScriptFormat.Compressed : CustomScriptFormat.UnCompressed;

            var executor = new CommandExecutor(new CustomScriptDbCommand(inputDirectory, format, deleteScripts.Checked, connectionString));
            executor.OnCommandCompleted += cmdExecutor_OnCommandCompleted;
            // Show is non-modal, so this handler returns while the executor window stays open; the
            // completion handler is attached before Execute is called.
            executor.Show(this);
            executor.Execute();
        }

        /// <summary>
        /// Four outcomes: success; failure with an error and a last action, showing both; failure
        /// with an error only; failure with no error object, showing a fixed text.
        /// </summary>
        private void cmdExecutor_OnCommandCompleted(object sender, CommandEventArgs e)
        {
            if (!e.Success)
            {
                if (e.Error != null)
                {
                    if (!string.IsNullOrEmpty(e.LastAction))
                    {
                        var error = $"Command completed with errors {Environment.NewLine}"
                                  + $"Last Action: {e.LastAction}{Environment.NewLine}{e.Error.Message}";

                        MessageBoxLauncher.Show(this, error, MakeCaption("Complete"));

                        return;
                    }

                    MessageBoxLauncher.Show(this, $"Command completed with errors {Environment.NewLine}{e.Error.Message}", MakeCaption("Complete"));
                }
                else
                {
                    MessageBoxLauncher.Show(this, "Command completed with errors", MakeCaption("Complete"));
                }
            }
            else
            {
                MessageBoxLauncher.Show(this, "Command completed successfully", MakeCaption("Complete"));
            }
        }

        /// <summary>
        /// Joins the form title and the given word with two spaces, e.g. "Complete" gives "Custom
        /// Scripts Processor  Complete".
        /// </summary>
        private string MakeCaption(string caption)
        {
            return $"{Text}  {caption}";
        }
        
        private void CloseForm_Click(object sender, EventArgs e)
        {
            Close();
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
            this.BrowseForScriptFiles = new System.Windows.Forms.Button();
            this.InputFolder = new System.Windows.Forms.TextBox();
            this.label11 = new System.Windows.Forms.Label();
            this.CloseForm = new System.Windows.Forms.Button();
            this.RunScripts = new System.Windows.Forms.Button();
            this.deleteScripts = new System.Windows.Forms.CheckBox();
            this.label4 = new System.Windows.Forms.Label();
            this.IAgree = new System.Windows.Forms.CheckBox();
            this.ZippedFiles = new System.Windows.Forms.RadioButton();
            this.UnzippedFiles = new System.Windows.Forms.RadioButton();
            this.SuspendLayout();
            // 
            // BrowseForScriptFiles
            // 
            this.BrowseForScriptFiles.Location = new System.Drawing.Point(460, 28);
            this.BrowseForScriptFiles.Name = "BrowseForScriptFiles";
            this.BrowseForScriptFiles.Size = new System.Drawing.Size(75, 23);
            this.BrowseForScriptFiles.TabIndex = 53;
            this.BrowseForScriptFiles.Text = "&Browse...";
            this.BrowseForScriptFiles.UseVisualStyleBackColor = true;
            this.BrowseForScriptFiles.Click += new System.EventHandler(this.BrowseForScriptFiles_Click);
            // 
            // InputFolder
            // 
            this.InputFolder.Location = new System.Drawing.Point(110, 30);
            this.InputFolder.Name = "InputFolder";
            this.InputFolder.Size = new System.Drawing.Size(341, 20);
            this.InputFolder.TabIndex = 52;
            // 
            // label11
            // 
            this.label11.AutoSize = true;
            this.label11.Location = new System.Drawing.Point(12, 30);
            this.label11.Name = "label11";
            this.label11.Size = new System.Drawing.Size(66, 13);
            this.label11.TabIndex = 54;
            this.label11.Text = "Script Folder";
            // 
            // CloseForm
            // 
            this.CloseForm.Location = new System.Drawing.Point(460, 250);
            this.CloseForm.Name = "CloseForm";
            this.CloseForm.Size = new System.Drawing.Size(75, 23);
            this.CloseForm.TabIndex = 58;
            this.CloseForm.Text = "&Close";
            this.CloseForm.UseVisualStyleBackColor = true;
            this.CloseForm.Click += new System.EventHandler(this.CloseForm_Click);
            // 
            // RunScripts
            // 
            this.RunScripts.Enabled = false;
            this.RunScripts.Location = new System.Drawing.Point(375, 250);
            this.RunScripts.Name = "RunScripts";
            this.RunScripts.Size = new System.Drawing.Size(75, 23);
            this.RunScripts.TabIndex = 57;
            this.RunScripts.Text = "&Run";
            this.RunScripts.UseVisualStyleBackColor = true;
            this.RunScripts.Click += new System.EventHandler(this.RunScripts_Click);
            // 
            // deleteScripts
            // 
            this.deleteScripts.AutoSize = true;
            this.deleteScripts.Location = new System.Drawing.Point(110, 98);
            this.deleteScripts.Name = "deleteScripts";
            this.deleteScripts.Size = new System.Drawing.Size(161, 17);
            this.deleteScripts.TabIndex = 59;
            this.deleteScripts.Text = "Delete scripts  when finished";
            this.deleteScripts.UseVisualStyleBackColor = true;
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label4.Location = new System.Drawing.Point(15, 205);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(442, 13);
            this.label4.TabIndex = 61;
            this.label4.Text = "WeltaZo is not responsible for the results of externally provided scripts.";
            // 
            // IAgree
            // 
            this.IAgree.AutoSize = true;
            this.IAgree.Location = new System.Drawing.Point(110, 235);
            this.IAgree.Name = "IAgree";
            this.IAgree.Size = new System.Drawing.Size(157, 17);
            this.IAgree.TabIndex = 60;
            this.IAgree.Text = "I agree, execute the scripts.";
            this.IAgree.UseVisualStyleBackColor = true;
            this.IAgree.CheckedChanged += new System.EventHandler(this.IAgree_CheckedChanged);
            // 
            // ZippedFiles
            // 
            this.ZippedFiles.AutoSize = true;
            this.ZippedFiles.Checked = true;
            this.ZippedFiles.Location = new System.Drawing.Point(400, 82);
            this.ZippedFiles.Name = "ZippedFiles";
            this.ZippedFiles.Size = new System.Drawing.Size(125, 17);
            this.ZippedFiles.TabIndex = 62;
            this.ZippedFiles.TabStop = true;
            this.ZippedFiles.Text = "Script files are zipped";
            this.ZippedFiles.UseVisualStyleBackColor = true;
            // 
            // UnzippedFiles
            // 
            this.UnzippedFiles.AutoSize = true;
            this.UnzippedFiles.Location = new System.Drawing.Point(400, 115);
            this.UnzippedFiles.Name = "UnzippedFiles";
            this.UnzippedFiles.Size = new System.Drawing.Size(143, 17);
            this.UnzippedFiles.TabIndex = 63;
            this.UnzippedFiles.Text = "Script files are not zipped";
            this.UnzippedFiles.UseVisualStyleBackColor = true;
            // 
            // Custom
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(584, 312);
            this.Controls.Add(this.UnzippedFiles);
            this.Controls.Add(this.ZippedFiles);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.IAgree);
            this.Controls.Add(this.deleteScripts);
            this.Controls.Add(this.CloseForm);
            this.Controls.Add(this.RunScripts);
            this.Controls.Add(this.BrowseForScriptFiles);
            this.Controls.Add(this.InputFolder);
            this.Controls.Add(this.label11);
            this.Name = "Custom";
            this.Text = "Custom Scripts Processor";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
