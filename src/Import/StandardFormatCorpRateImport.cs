/*
 * Collects an effective date, a CSV file and a usage, then passes them to the virtual
 * LoadRateFile. Subclasses override that method to send the same inputs to a different helper. On
 * success it reports and closes; on failure it re-enables the buttons and shows the message.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;

namespace WeltaZo.Setup.Database.Import
{
	/// <summary>
	/// Loads a standard format corporate rate file, for all sites, effective on the chosen date.
	/// The usage decides whether the negotiated rates of the imported services are expired.
	/// </summary>
	public class StandardFormatCorpRateImport : ImportForm
	{
		protected List<Button> toggleItems;
		protected DateTimePicker EffectiveDate;
		protected TextBox RateFile;
		protected Button BrowseForRateFile;
		protected ComboBox UsageList;
		protected Label UsageLabel;
		protected Button LoadRates;
		protected Button CloseForm;

		public StandardFormatCorpRateImport(string connectionString) : base(connectionString) {
			InitializeComponent();
			this.toggleItems = new List<Button> { this.CloseForm, this.LoadRates };
			this.Filter = "Standard Format Rate File (*.csv) |*.csv";
			// The combo box holds the enum values themselves, so SelectedItem can be cast straight
			// back to CorpRateUsage.
			this.UsageList.DataSource = new[] { CorpRateUsage.Shipment, CorpRateUsage.Import };
		}

		public override void RateFileSelected(string path) {
			base.RateFileSelected(path);
			this.RateFile.Text = path;
		}

		/// <summary>
		/// Runs the import; the effective date is the picker's date part.
		/// </summary>
		protected virtual void LoadRateFile(DateTime effectiveDate, string path, CorpRateUsage usage) {
			new StandardFormatCorpRateHelper(effectiveDate, this.connectionString).LoadRates(path, usage);
		}

		private void LoadRates_Click(object sender, EventArgs e) {
			if (!File.Exists(RateFile.Text)) {
				MessageBoxLauncher.Show(this, "Rate file not found", this.Text);
				return;
			}
			EnableButtons(toggleItems, false);
			try {
				// The picker's time part is removed here, so a value picked at 14:30 arrives as
				// midnight of that day.
				this.LoadRateFile(this.EffectiveDate.Value.Date, this.RateFile.Text, (CorpRateUsage)this.UsageList.SelectedItem);
				MessageBoxLauncher.Show(this, "Import completed successfully", this.Text);
				this.Close();
			} catch (Exception ex) {
				// The buttons are re-enabled only here, because the success path closes the form.
				EnableButtons(toggleItems, true);
				MessageBoxLauncher.Show(this, ex.Message, this.Text + " Error");
			}
		}

		private void InitializeComponent() {
			this.EffectiveDate = new DateTimePicker { Location = new System.Drawing.Point(102, 15), Size = new System.Drawing.Size(200, 20), Format = DateTimePickerFormat.Short, Name = "EffectiveDate" };
			this.RateFile = new TextBox { Location = new System.Drawing.Point(102, 45), Size = new System.Drawing.Size(341, 20), Enabled = false, Name = "RateFile" };
			this.BrowseForRateFile = new Button { Location = new System.Drawing.Point(449, 44), Size = new System.Drawing.Size(75, 23), Text = "&Browse...", Name = "BrowseForRateFile" };
			this.UsageList = new ComboBox { Location = new System.Drawing.Point(102, 75), Size = new System.Drawing.Size(200, 21), DropDownStyle = ComboBoxStyle.DropDownList, Name = "UsageList" };
			this.UsageLabel = new Label { Location = new System.Drawing.Point(4, 79), AutoSize = true, Text = "Usage" };
			this.LoadRates = new Button { Location = new System.Drawing.Point(368, 110), Size = new System.Drawing.Size(75, 23), Text = "&Load", Name = "LoadRates" };
			this.CloseForm = new Button { Location = new System.Drawing.Point(449, 110), Size = new System.Drawing.Size(75, 23), Text = "&Close", Name = "CloseForm" };
			this.BrowseForRateFile.Click += (sender, e) => DoBrowseForRateFile();
			this.LoadRates.Click += this.LoadRates_Click;
			this.CloseForm.Click += (sender, e) => Close();
			this.ClientSize = new System.Drawing.Size(536, 145);
			this.Controls.AddRange(new Control[] {
				new Label { Location = new System.Drawing.Point(4, 19), AutoSize = true, Text = "Effective Date" }, this.EffectiveDate,
				new Label { Location = new System.Drawing.Point(4, 49), AutoSize = true, Text = "Rate File" }, this.RateFile, this.BrowseForRateFile,
				this.UsageLabel, this.UsageList, this.LoadRates, this.CloseForm });
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "StandardFormatCorpRateImport";
			this.StartPosition = FormStartPosition.CenterParent;
			this.Text = "Standard Format Corp Rates Import";
		}
	}
}
