/*
 * Window for importing one standard-format rate file. The user picks a carrier, an account, the
 * file and an effective date, and must tick the acknowledgement before Load Rates is enabled.
 * LoadRates_Click hands the file to a StandardFormatRateHelper, which loads it in one transaction.
 * Optional constructor arguments fix the carrier and the file so the user can't change them.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using System.IO;
using System;

namespace WeltaZo.Setup.Database.Import
{
	public partial class StandardFormatRateImport : ImportForm
	{
		/// <summary>
		/// Buttons disabled while an import runs and enabled again if it fails.
		/// </summary>
		protected List<Button> toggleItems;
		protected string carrierAbbreviationField;
		#region Constructors
		public StandardFormatRateImport(string connectionString) : this(connectionString, null, null) {}
		/// <summary>
		/// A given rate file is shown but locked, and a given carrier becomes the only entry in the
		/// carrier list when the form loads.
		/// </summary>
		public StandardFormatRateImport(string connectionString, string carrierAbbreviation, string rateFile) : base(connectionString) {
            InitializeComponent();
            this.toggleItems = new List<Button> { this.CloseForm, this.LoadRates };
			this.Filter = "Standard Format Rate File (*.csv) |*.csv";
			if (!string.IsNullOrEmpty(rateFile)) {
				this.RateFile.Text = rateFile;
				this.RateFile.Enabled = false;
				this.BrowseForRateFile.Enabled = false;
			}
			this.carrierAbbreviationField = carrierAbbreviation;
		}
		#endregion
		#region Private Methods
		private void LoadAccounts() {
			var nrh = new NegotiatedRateHelper(this.connectionString);
			this.AccountList.DataSource = nrh.GetCarrierAccounts(this.CarrierList.Text); 
			this.AccountList.DisplayMember = "Display";
		}
		/// <summary>
		/// Overriding this lets a subclass supply its own helper; building the helper queries the
		/// database three times.
		/// </summary>
		protected virtual StandardFormatRateHelper CreateHelper(DateTime effectiveDate) {
			return new StandardFormatRateHelper(effectiveDate, this.connectionString);
		}
        #endregion
        #region Public Methods
        public override void RateFileSelected(string path) {
			base.RateFileSelected(path);
			this.RateFile.Text = path;
		}
		#endregion
		#region Controller						
		private void CloseForm_Click(object sender, EventArgs e) {
            this.Close();
        }
		private void CarrierList_SelectedIndexChanged(object sender, EventArgs e) {
			this.LoadAccounts();
		}
		/// <summary>
		/// Selecting the first carrier raises SelectedIndexChanged, which fills the account list
		/// for it.
		/// </summary>
		private void StandardFormatRateImport_Load(object sender, EventArgs e) {
			if (string.IsNullOrEmpty(this.carrierAbbreviationField)) {
				this.CarrierList.DataSource = Helper.GetCarriers(this.ConnectionString);
				this.CarrierList.SelectedIndex = 0;
			} else {
				this.CarrierList.Items.Add(this.carrierAbbreviationField);
				this.CarrierList.SelectedIndex = 0;
			}
		}
		private void BrowseForRateFile_Click(object sender, EventArgs e) {
			DoBrowseForRateFile();
		}
		private void IAgree_CheckedChanged(object sender, EventArgs e) {
			this.LoadRates.Enabled = this.IAgree.Checked;
		}
		/// <summary>
		/// The file check runs first, so a missing path shows a message without touching the
		/// database.
		/// </summary>
		private void LoadRates_Click(object sender, EventArgs e) {
			if (!File.Exists(RateFile.Text)) {
				MessageBoxLauncher.Show(this, "Rate file not found", "Standard Format Rates Import");
				return;
			}
			EnableButtons(toggleItems, false);
			try {
				// Only the date part of the picker value is used as the effective date.
				var srh = this.CreateHelper(this.EffectiveDate.Value.Date);
				srh.LoadRates(this.RateFile.Text, this.AccountList.SelectedItem as SiteAccount);
				MessageBoxLauncher.Show(this, "Import completed successfully", "Standard Format Rates Import");
				this.Close();
			} catch (Exception ex) {
				EnableButtons(toggleItems, true);
				MessageBoxLauncher.Show(this, ex.Message, "Standard Format Rates Import Error");
			}
		}
		#endregion
	}
}
