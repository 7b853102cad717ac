/*
 * Collects a rate file, destination country, freight company name, effective date and load action,
 * then passes them as a FreightRateImportRequest to a modal FreightRateLoader dialog. Load Rates
 * stays disabled until the disclaimer box is ticked. While a load runs, both Load Rates and Close
 * are disabled. They are enabled again by the loader's completion event, or by the catch block if
 * building or showing the loader throws.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;

namespace WeltaZo.Setup.Database.Import
{
    public partial class FreightRateImport : ImportForm
    {
        /// <summary>
        /// Buttons disabled for the duration of a load; filled in the constructor only after
        /// InitializeComponent has created them.
        /// </summary>
        protected List<Button> toggleItems;

        public FreightRateImport(string connectionString)
            : base(connectionString)
        {
            InitializeComponent();
            toggleItems = new List<Button>(new[]{CloseForm, LoadRates});
            Filter = @"Freight Rate File (*.csv) | *.csv;";
        }

        public override void RateFileSelected(string path)
        {
            base.RateFileSelected(path);
            // Runs the base handling first, then shows the chosen path in the box that
            // LoadRates_Click reads.
            RateFile.Text = path;
        }

        private void IAgree_CheckedChanged(object sender, EventArgs e)
        {
            // Load Rates starts disabled in the designer; ticking the disclaimer enables it and
            // unticking disables it again.
            LoadRates.Enabled = IAgree.Checked;
        }

        private void LoadRates_Click(object sender, EventArgs e)
        {
            if(!File.Exists(RateFile.Text))
            {
                MessageBoxLauncher.Show(this,"Rate file not found","Freight Rate Import");
                return;
            }

            if (DestinationCountryList.Text.Length == 0)
            {
                MessageBoxLauncher.Show(this, "Freight company name is required", "Freight Rate Import");
                return;
            }            

            if (FreightCompanyName.Text.Length == 0)
            {
                MessageBoxLauncher.Show(this, "Freight company name is required", "Freight Rate Import");
                return;
            }

            if (!IsDate(EffectiveDate.Text))
            {
                MessageBoxLauncher.Show(this, "Effective date is required", "Freight Rate Import");
                return;
            }

            // Disabled before the dialog opens; executor_OnCommandCompleted re-enables them
            // whether the run succeeds or fails.
            EnableButtons(toggleItems,false);
            try
            {
                // DateTime.Parse runs only after the IsDate check above has passed.
                var request = new FreightRateImportRequest
                {
                    ConnectionString = ConnectionString,
                    FileToLoad = RateFile.Text,
                    FreightCompanyName = FreightCompanyName.Text,
                    DestinationCountryName = DestinationCountryList.Text,
                    RateEffectiveDate = DateTime.Parse(EffectiveDate.Text),
                    Action = GetLoadAction()
                };

                // ShowDialog blocks until the loader closes, and the using declaration disposes it
                // when the try block ends.
                using var executor = new FreightRateLoader(request);
                executor.OnCommandCompleted += executor_OnCommandCompleted;
                executor.ShowDialog(this);
            }
            catch(Exception ex)
            {
                EnableButtons(toggleItems,true);
                MessageBoxLauncher.Show(this,ex.Message,"Freight Rate Import Error");
            }
        }

        private LoadAction GetLoadAction()
        {
            // StageAndLoad is checked by default in the designer and is also the fallback when
            // neither other option is checked.
            if(StageOnly.Checked)
            {
                return LoadAction.StageOnly;
            }
            if(LoadStagedRatesOnly.Checked)
            {
                return LoadAction.LoadOnly;
            }
            return LoadAction.StageAndLoad;
        }

        private void executor_OnCommandCompleted(object sender, CommandEventArgs e)
        {
            // Re-enables the buttons in every outcome, then shows the error message, a generic
            // failure or success, with the form's Name as caption. A cancelled run has Success
            // false and no Error, so it shows the generic failure text.
            EnableButtons(toggleItems,true);

            if (!e.Success)
            {
                if(e.Error != null)
                    MessageBoxLauncher.Show(this, e.Error.Message,Name);
                else
                    MessageBoxLauncher.Show(this, "Command completed with errors", Name);
            }
            else
                MessageBoxLauncher.Show(this, "Command completed successfully", Name);
        }

        protected void CloseForm_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void FreightRateImport_Load(object sender, EventArgs e)
        {
            // Selects the first country, so the drop-down list has a selection before any load.
            DestinationCountryList.SelectedIndex = 0;
        }

        private void BrowseForRateFile_Click(object sender, EventArgs e)
        {
            DoBrowseForRateFile();
        }

        private void ViewFormat_Click(object sender, EventArgs e)
        {
            // The embedded resource is copied to the application directory only when no file is
            // there, so an existing copy is reused unchanged.
            var fileToOpen = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, @"StandardFreightRateImportFormat.txt");
            if(!File.Exists(fileToOpen))
            {
                using (TextReader tr = new StreamReader(typeof(FreightRateImport).Assembly.GetManifestResourceStream("WeltaZo.Setup.Database.Resources.StandardFreightRateImportFormat.txt")))
                {
                    File.WriteAllText(fileToOpen, tr.ReadToEnd());
                }
            }

            System.Diagnostics.Process.Start(fileToOpen);
        }
    }
}
