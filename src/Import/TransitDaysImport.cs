/*
 * Gathers a carrier, a service code, a transit file and its format, checks that the carrier
 * service exists, then lets TransitDaysLoader do the replacement. The carrier list is filled from
 * the database when the form loads, not in the constructor.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;

namespace WeltaZo.Setup.Database.Import
{
	/// <summary>
	/// Replaces a carrier service's transit days from a short or detailed transit file.
	/// </summary>
	public class TransitDaysImport : ImportForm
	{
		protected List<Button> toggleItems;
		protected ComboBox CarrierList;
		protected TextBox ServiceCode;
		protected TextBox RateFile;
		protected Button BrowseForRateFile;
		protected ComboBox FormatList;
		protected Button LoadRates;
		protected Button CloseForm;

		public TransitDaysImport(string connectionString) : base(connectionString)
		{
			InitializeComponent();
			this.toggleItems = new List<Button> { this.CloseForm, this.LoadRates };
			this.Filter = "Transit Days File (*.csv) |*.csv";
			this.FormatList.DataSource = new[] { TransitFileFormat.Short, TransitFileFormat.Detailed };
			// This runs on Load, so the carrier query happens when the form is shown; until then
			// the list is empty.
			this.Load += (sender, e) => this.CarrierList.DataSource = Helper.GetCarriers(this.ConnectionString);
		}

		protected override string Title
		{
			get { return "Select a transit days file"; }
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
				MessageBoxLauncher.Show(this, "Transit file not found", this.Text);
				return;
			}
			EnableButtons(toggleItems, false);
			try
			{
				// The check comes first, so an unknown carrier service ends as the form's error
				// message and never reaches the loader; the thrown exception goes to the catch
				// below.
				if (!Helper.CarrierServiceExists(CarrierList.Text, ServiceCode.Text, this.ConnectionString))
				{
					throw new Exception(string.Format("Carrier service {0} {1} not found", CarrierList.Text, ServiceCode.Text));
				}
				// FormatList holds TransitFileFormat values, so SelectedItem casts back directly.
				new TransitDaysLoader(this.ConnectionString, CarrierList.Text, ServiceCode.Text, RateFile.Text, (TransitFileFormat)FormatList.SelectedItem).Load();
				MessageBoxLauncher.Show(this, "Import completed successfully", this.Text);
				this.Close();
			}
			catch (Exception ex)
			{
				EnableButtons(toggleItems, true);
				MessageBoxLauncher.Show(this, ex.Message, this.Text + " Error");
			}
		}

		private void InitializeComponent()
		{
			this.CarrierList = new ComboBox { Location = new System.Drawing.Point(102, 15), Size = new System.Drawing.Size(120, 21), DropDownStyle = ComboBoxStyle.DropDownList, Name = "CarrierList" };
			this.ServiceCode = new TextBox { Location = new System.Drawing.Point(102, 45), Size = new System.Drawing.Size(120, 20), Name = "ServiceCode" };
			this.RateFile = new TextBox { Location = new System.Drawing.Point(102, 75), Size = new System.Drawing.Size(341, 20), Enabled = false, Name = "RateFile" };
			this.BrowseForRateFile = new Button { Location = new System.Drawing.Point(449, 74), Size = new System.Drawing.Size(75, 23), Text = "&Browse...", Name = "BrowseForRateFile" };
			this.FormatList = new ComboBox { Location = new System.Drawing.Point(102, 105), Size = new System.Drawing.Size(120, 21), DropDownStyle = ComboBoxStyle.DropDownList, Name = "FormatList" };
			this.LoadRates = new Button { Location = new System.Drawing.Point(368, 140), Size = new System.Drawing.Size(75, 23), Text = "&Load", Name = "LoadRates" };
			this.CloseForm = new Button { Location = new System.Drawing.Point(449, 140), Size = new System.Drawing.Size(75, 23), Text = "&Close", Name = "CloseForm" };
			this.BrowseForRateFile.Click += (sender, e) => DoBrowseForRateFile();
			this.LoadRates.Click += this.LoadRates_Click;
			this.CloseForm.Click += (sender, e) => Close();
			this.ClientSize = new System.Drawing.Size(536, 175);
			this.Controls.AddRange(new Control[] {
				new Label { Location = new System.Drawing.Point(4, 19), AutoSize = true, Text = "Carrier" }, this.CarrierList,
				new Label { Location = new System.Drawing.Point(4, 49), AutoSize = true, Text = "Service Code" }, this.ServiceCode,
				new Label { Location = new System.Drawing.Point(4, 79), AutoSize = true, Text = "Transit File" }, this.RateFile, this.BrowseForRateFile,
				new Label { Location = new System.Drawing.Point(4, 109), AutoSize = true, Text = "Format" }, this.FormatList,
				this.LoadRates, this.CloseForm });
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "TransitDaysImport";
			this.StartPosition = FormStartPosition.CenterParent;
			this.Text = "Transit Days Import";
		}
	}
}
