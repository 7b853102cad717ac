/*
 * Reads a single-column CSV into an in-memory DataTable, then deletes every row of
 * rstFimsAirwayBill and loads the table through DataLoader inside one transaction. Errors from
 * either step reach the user as a message box from LoadRates_Click.
 */
using System;
using System.Data;
using System.IO;
using System.Windows.Forms;

namespace WeltaZo.Setup.Database.Import
{
	/// <summary>
	/// Replaces the rows of rstFimsAirwayBill, in one transaction, with the air waybill numbers
	/// of a CSV file that has a header line and one number a line.
	/// </summary>
	public class FimsAirwayBillImport : ImportForm
	{
		protected TextBox RateFile;
		protected Button BrowseForRateFile;
		protected Button LoadRates;
		protected Button CloseForm;

		public FimsAirwayBillImport(string connectionString) : base(connectionString)
		{
			InitializeComponent();
			this.Filter = "FIM Air Waybill File (*.csv) |*.csv";
		}

		protected override string Title
		{
			get { return "Select a FIM air waybill file"; }
		}

		public override void RateFileSelected(string path)
		{
			base.RateFileSelected(path);
			this.RateFile.Text = path;
		}

		/// <summary>
		/// Blank lines are skipped; a line with more than one field stops the import before the
		/// transaction starts.
		/// </summary>
		public void LoadAirwayBills(string path)
		{
			var data = new DataTable("rstFimsAirwayBill") { Columns = { new DataColumn("AirwayBillNumber", typeof(string)) } };
			using (var reader = new StreamReader(path))
			{
				var parser = new CsvReader(reader, 1);
				while (!parser.EndOfStream)
				{
					var row = parser.GetNextRow();
					// A line such as 123,456 has two fields and ends the import here, while the
					// file is still being read.
					if (row.Length > 1)
					{
						throw new Exception("Invalid data row: " + string.Join(",", row));
					}
					// A row with no fields, or with only whitespace, is skipped; the number is
					// stored trimmed, so " 123 " becomes "123".
					if (row.Length == 1 && row[0].Trim().Length > 0)
					{
						data.Rows.Add(row[0].Trim());
					}
				}
			}
			using (var loader = new DataLoader(connectionString))
			{
				loader.BeginTransaction();
				// The delete runs before the load in the same transaction, so the table ends up
				// holding exactly the file's numbers, duplicates included.
				loader.Execute("delete from rstFimsAirwayBill");
				loader.Load("rstFimsAirwayBill", data);
				loader.CommitTransaction();
			}
		}

		private void LoadRates_Click(object sender, EventArgs e)
		{
			if (!File.Exists(RateFile.Text))
			{
				MessageBoxLauncher.Show(this, "File not found", this.Text);
				return;
			}
			try
			{
				LoadAirwayBills(RateFile.Text);
				MessageBoxLauncher.Show(this, "Command completed successfully", this.Text);
			}
			catch (Exception ex)
			{
				MessageBoxLauncher.Show(this, ex.Message, this.Text);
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
			this.Controls.AddRange(new Control[] { new Label { Location = new System.Drawing.Point(4, 25), AutoSize = true, Text = "Import Path" }, this.RateFile, this.BrowseForRateFile, this.LoadRates, this.CloseForm });
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "FimsAirwayBillImport";
			this.StartPosition = FormStartPosition.CenterParent;
			this.Text = "FIM AWB Import";
		}
	}
}
