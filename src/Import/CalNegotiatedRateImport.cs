/*
 * Lets the user pick a CSV rate file and converts it with CalNegotiatedRateHelper into a temp
 * file. It then opens StandardFormatRateImport on that file as a modal child for carrier CAL. The
 * Load and Close buttons stay disabled until that child closes or a step throws.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;

namespace WeltaZo.Setup.Database.Import
{
	/// <summary>
	/// Converts an OnTrac rate sheet to the standard rate format in the temp folder, then hands
	/// that file to the standard format rate import for carrier CAL.
	/// </summary>
	public class CalNegotiatedRateImport : ImportForm
	{
		protected List<Button> toggleItems;
		protected TextBox RateFile;
		protected Button BrowseForRateFile;
		protected Button LoadRates;
		protected Button CloseForm;

		public CalNegotiatedRateImport(string connectionString) : base(connectionString)
		{
			InitializeComponent();
			this.toggleItems = new List<Button> { this.CloseForm, this.LoadRates };
			this.Filter = "OnTrac Rate File (*.csv) |*.csv";
		}

		protected override string Title
		{
			get { return "Select an OnTrac rate file"; }
		}

		public override void RateFileSelected(string path)
		{
			base.RateFileSelected(path);
			this.RateFile.Text = path;
		}

		private void LoadRates_Click(object sender, EventArgs e)
		{
			if (!File.Exists(RateFile.Text))
			{
				MessageBoxLauncher.Show(this, "Rate file not found", "CAL Negotiated Rates Import");
				return;
			}
			// This call is paired with the one in finally, so the buttons come back after a
			// success, a failed conversion or a failed import dialog alike.
			EnableButtons(toggleItems, false);
			try
			{
				// GetTempFileName creates an empty file with a unique name, and the conversion
				// writes into that file.
				string standardFile = Path.GetTempFileName();
				new CalNegotiatedRateHelper().ConvertToStandardFormat(RateFile.Text, standardFile);
				using (var import = new StandardFormatRateImport(this.connectionString, "CAL", standardFile))
				{
					import.ShowDialog(this);
				}
			}
			catch (Exception ex)
			{
				MessageBoxLauncher.Show(this, ex.Message, "CAL Negotiated Rates Import Error");
			}
			finally
			{
				EnableButtons(toggleItems, true);
			}
		}

		private void InitializeComponent()
		{
			this.RateFile = new TextBox { Location = new System.Drawing.Point(102, 21), Size = new System.Drawing.Size(341, 20), Enabled = false, Name = "RateFile" };
			this.BrowseForRateFile = new Button { Location = new System.Drawing.Point(449, 20), Size = new System.Drawing.Size(75, 23), Text = "&Browse...", Name = "BrowseForRateFile" };
			this.LoadRates = new Button { Location = new System.Drawing.Point(368, 60), Size = new System.Drawing.Size(75, 23), Text = "&Load", Name = "LoadRates" };
			this.CloseForm = new Button { Location = new System.Drawing.Point(449, 60), Size = new System.Drawing.Size(75, 23), Text = "&Close", Name = "CloseForm" };
			this.BrowseForRateFile.Click += (sender, e) => DoBrowseForRateFile();
			this.LoadRates.Click += this.LoadRates_Click;
			this.CloseForm.Click += (sender, e) => Close();
			this.ClientSize = new System.Drawing.Size(536, 95);
			this.Controls.AddRange(new Control[] { new Label { Location = new System.Drawing.Point(4, 25), AutoSize = true, Text = "Rate File" }, this.RateFile, this.BrowseForRateFile, this.LoadRates, this.CloseForm });
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "CalNegotiatedRateImport";
			this.StartPosition = FormStartPosition.CenterParent;
			this.Text = "CAL Negotiated Rates Import";
		}
	}
}
