/*
 * Collects a DDU file path, an effective date and a file type, then hands them to
 * DDUAddressImporter. The load button is enabled only while the agreement box is ticked. A click
 * validates the inputs and then calls LoadRemote or LoadPoBox depending on the chosen type.
 * Success closes the form, and failure shows the exception message.
 */
using System;
using System.Windows.Forms;
using WeltaZo.Setup.Database.Import.UpsBasic;

namespace WeltaZo.Setup.Database.Import {
    public partial class UpsBasicDDUImport : Import.ImportForm {
        public UpsBasicDDUImport() {
            InitializeComponent();
        }

        public UpsBasicDDUImport(string connectionString)
            : base(connectionString) {
            InitializeComponent();
        }

        /// <summary>
        /// Unticking the box disables loading again.
        /// </summary>
        private void IAgree_CheckedChanged_1(object sender, EventArgs e) {
            LoadRates.Enabled = IAgree.Checked;
        }

        private void LoadRates_Click(object sender, EventArgs e) {
            // These checks run before any database work. The date must pass IsDate before
            // Convert.ToDateTime parses it.
            if (!System.IO.File.Exists(RateFile.Text)) {
                MessageBoxLauncher.Show(
                    this,
                    "DDU file not found",
                    "DDU data import");
                return;
            }

            if (!IsDate(EffectiveDate.Text)) {
                MessageBoxLauncher.Show(
                    this,
                    "Effective date is required",
                    "DDU data import");
                return;
            }

            // The drop-down starts with nothing chosen, and neither importer runs then.
            if (comboBox1.Text.Length == 0) {
                MessageBoxLauncher.Show(
                    this,
                    "DDU file type is required",
                    "DDU data import");
                return;
            }

            // The drop-down holds only "Remote" and "PoBox", so at most one of the two tests below
            // matches. An exception from either loader keeps the form open so the user can retry.
            try {
                var ddu = new DDUAddressImporter();
                ddu.ConnectionString = ConnectionString;
                if (comboBox1.Text.Equals("Remote", StringComparison.InvariantCultureIgnoreCase))
                    ddu.LoadRemote(RateFile.Text, Convert.ToDateTime(EffectiveDate.Text));
                if (comboBox1.Text.Equals("PoBox", StringComparison.InvariantCultureIgnoreCase))
                    ddu.LoadPoBox(RateFile.Text, Convert.ToDateTime(EffectiveDate.Text));
                // Name is the form's Name, "UpsBasicDDUImport", used here as the caption.
                MessageBoxLauncher.Show(this, "File imported successfully", Name);
                Close();
            }
            catch (Exception ex) {
                MessageBoxLauncher.Show(this, "Import failed " + ex.Message);
            }
        }

        private void BrowseForRateFile_Click(object sender, EventArgs e) {
            // The C drive root is used only when no file was chosen before.
            DoBrowseForRateFile(@"c:\");
            RateFile.Text = FilePath;
        }

        public override void DoBrowseForRateFile(string defaultInitialDirectory) {
            using OpenFileDialog oDialog = new OpenFileDialog();
            oDialog.Multiselect = false;
            oDialog.Title = "Select a DDU file";
            oDialog.Filter = Filter;
            // A later browse starts in the folder of the file chosen last.
            if (string.IsNullOrEmpty(FilePath))
                oDialog.InitialDirectory = defaultInitialDirectory;
            else {
                System.IO.FileInfo fi = new System.IO.FileInfo(FilePath);
                oDialog.InitialDirectory = fi.DirectoryName;
            }

            // Only OK passes the chosen name to RateFileSelected. Cancel leaves FilePath as it
            // was.
            if (oDialog.ShowDialog(this) == DialogResult.OK)
                RateFileSelected(oDialog.FileName);
        }

        private void CloseForm_Click(object sender, EventArgs e) {
            Close();
        }
    }
}
