/*
 * Windows Forms dialog that imports a chosen CSV file as rates, zones or routes. The user picks a
 * file through the base form's browse logic, and RateFileSelected copies the path into the text
 * box. The user then picks one of three radio buttons, whose Tag of 1, 2 or 3 selects the import.
 * Load is enabled only while the agreement box is ticked. Loading checks that the file exists,
 * disables the buttons, runs the matching helper, then closes on success or re-enables only Close
 * on failure. View Format opens a text template, extracting it from embedded resources to the
 * application folder the first time.
 */
using WeltaZo.Setup.Database.Import.PRGC;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

namespace WeltaZo.Setup.Database.Import
{
	public class PackageRatedGenericCarrierImport : ImportForm
	{
		/// <summary>
		/// Close and Load, which are disabled together while an import runs.
		/// </summary>
		protected  List<Button>  toggleItems;

		private System.ComponentModel.IContainer components = null;

		protected System.Windows.Forms.Button BrowseForRateFile;
		protected System.Windows.Forms.TextBox InputFile;
		protected System.Windows.Forms.Label label11;
		private System.Windows.Forms.DateTimePicker EffectiveDate;
		protected System.Windows.Forms.Label label3;
		protected System.Windows.Forms.Button CloseForm;
		protected System.Windows.Forms.Button LoadData;
		protected System.Windows.Forms.Label label4;
		protected System.Windows.Forms.CheckBox IAgree;
		private System.Windows.Forms.RadioButton LoadRates;
		private System.Windows.Forms.RadioButton LoadZones;
		private System.Windows.Forms.RadioButton LoadRoutes;
    private Button ViewFormat;

    public PackageRatedGenericCarrierImport( string connectionString ): base( connectionString )
		{
			InitializeComponent();

			// Replaces the fixed value set by the designer with the current time.
			EffectiveDate.Value = DateTime.Now;

      toggleItems = new List<Button>(new Button[] { CloseForm, LoadData });

      Filter = "Stadnard PRGC Format Rate File (*.csv) |*.csv";
		}

		private void PackageRatedGenericCarrierImport_Load(object sender, System.EventArgs e)
		{

		}

		/// <summary>
		/// Load follows the box. Because each import unchecks the box, Load stays disabled after a
		/// failed import until the box is ticked again.
		/// </summary>
		private void IAgree_CheckedChanged(object sender, System.EventArgs e)
		{
			LoadData.Enabled = IAgree.Checked;
		}

		/// <summary>
		/// Zone import uses today's date instead of the picker, so the picker and its label are
		/// disabled while Zones is selected. The event also fires on uncheck, which re-enables
		/// them.
		/// </summary>
		private void LoadZones_CheckedChanged(object sender, System.EventArgs e)
		{
			EffectiveDate.Enabled =
			label3       .Enabled = !LoadZones.Checked;
		}

		private void BrowseForRateFile_Click(object sender, System.EventArgs e)
		{
			DoBrowseForRateFile();
		}

		private void LoadData_Click(object sender, System.EventArgs e)
		{
      // Tags are the strings "1" to "3". LoadRates starts checked, so one of the form's own radio
      // buttons is always checked. Any other tag does nothing.
      switch (Convert.ToInt32((Controls.OfType<RadioButton>().FirstOrDefault(r => r.Checked).Tag)))
      {
        case 1:
          ProcessRates();
          break;
        case 2:
          ProcessZones();
          break;
        case 3:
          ProcessRoutes();
          break;
      }
		}

    private void ViewFormat_Click(object sender, EventArgs e)
    {
      string file = string.Empty;
      string templateName = string.Empty;

      switch (Convert.ToInt32((Controls.OfType<RadioButton>().FirstOrDefault(r => r.Checked).Tag)))
      {
        case 1:
          templateName = "Standard Package Carrier Rate Import Format.txt";
          file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, templateName);
          break;
        case 2:
          templateName = "Standard Package Carrier Zone Import Format.txt";
          file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, templateName);
          break;
        case 3:
          templateName = "Standard Package Carrier Route Import Format.txt";
          file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, templateName);
          break;
      }

      // The template is written out only if it is missing, so an existing file in the application
      // folder is opened as it is. The resource name is the namespace prefix plus the template
      // name.
      if (!File.Exists(file))
      {
        using (TextReader reader = new StreamReader(typeof(FreightRateImport).Assembly.GetManifestResourceStream("WeltaZo.Setup.Database.Resources." + templateName)))
        {
          File.WriteAllText(file, reader.ReadToEnd());
        }
      }

      // Opening the .txt path starts the program the system associates with that file type.
      Process.Start(file);
    }

    private void CloseForm_Click(object sender, System.EventArgs e)
		{
			this.Close();
		}

		private void ProcessRates()
		{
			if( !File.Exists (InputFile.Text) )
			{
        MessageBoxLauncher.Show(this, "Rate file not found", "PRGC Format Rates Import");
				
				return;
			}

      // Buttons are disabled before the import starts so it cannot be started twice or the form
      // closed mid-run.
      EnableButtons(toggleItems, false);

			IAgree.CheckState = CheckState.Unchecked;

			try
			{
				// Only the date part of the picker is used as the effective date.
				new PRGCRateImportHelper(EffectiveDate.Value.Date, connectionString).LoadRates(InputFile.Text);

				MessageBoxLauncher.Show(this, "Import completed successfully", "PRGC Format Rates Import");

				this.Close();
			}
			catch( Exception  ex )
			{
				MessageBoxLauncher.Show( this, ex.Message, "PRGC Format Rates Import Error" );

				this.CloseForm.Enabled = true;
			}
		}

    private void ProcessZones()
    {
      if (!File.Exists(InputFile.Text))
      {
        MessageBoxLauncher.Show(this, "Zone file not found", "PRGC Format Zones Import");

        return;
      }

      EnableButtons(toggleItems, false);

      IAgree.CheckState = CheckState.Unchecked;

      try
      {
        // Zones always use today's date, whatever the picker shows.
        new PRGCZoneImportHelper(DateTime.Today, connectionString).LoadZones(InputFile.Text);

        MessageBoxLauncher.Show(this, "Import completed successfully", "PRGC Format Zones Import");

        this.Close();
      }
      catch (Exception ex)
      {
        MessageBoxLauncher.Show(this, ex.Message, "PRGC Format Zones Import Error");

        this.CloseForm.Enabled = true;
      }
    }

    private void ProcessRoutes()
    {
      if (!File.Exists(InputFile.Text))
      {
        MessageBoxLauncher.Show(this, "Rate file not found", "PRGC Format Rates Import");

        return;
      }

      EnableButtons(toggleItems, false);

      IAgree.CheckState = CheckState.Unchecked;

      try
      {
        new PRGCRouteImportHelper(EffectiveDate.Value.Date, connectionString).LoadRoutes(InputFile.Text);

        MessageBoxLauncher.Show(this, "Import completed successfully", "PRGC Format Routes Import");

          this.Close();
      }
      catch (Exception ex)
      {
        MessageBoxLauncher.Show(this, ex.Message, "PRGC Format Routes Import Error");
        
        this.CloseForm.Enabled = true;
      }
    }

    /// <summary>
    /// Runs after the user picks a file, after the base handling, and shows the path that
    /// ProcessRates, ProcessZones and ProcessRoutes read.
    /// </summary>
    public override void	RateFileSelected(string path)
		{
			base.RateFileSelected (path);

			InputFile.Text = path;
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if( components != null )
					components.Dispose();
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
      this.BrowseForRateFile = new System.Windows.Forms.Button();
      this.InputFile = new System.Windows.Forms.TextBox();
      this.label11 = new System.Windows.Forms.Label();
      this.EffectiveDate = new System.Windows.Forms.DateTimePicker();
      this.label3 = new System.Windows.Forms.Label();
      this.CloseForm = new System.Windows.Forms.Button();
      this.LoadData = new System.Windows.Forms.Button();
      this.label4 = new System.Windows.Forms.Label();
      this.IAgree = new System.Windows.Forms.CheckBox();
      this.LoadRates = new System.Windows.Forms.RadioButton();
      this.LoadZones = new System.Windows.Forms.RadioButton();
      this.LoadRoutes = new System.Windows.Forms.RadioButton();
      this.ViewFormat = new System.Windows.Forms.Button();
      this.SuspendLayout();
      // 
      // BrowseForRateFile
      // 
      this.BrowseForRateFile.Location = new System.Drawing.Point(460, 28);
      this.BrowseForRateFile.Name = "BrowseForRateFile";
      this.BrowseForRateFile.Size = new System.Drawing.Size(75, 23);
      this.BrowseForRateFile.TabIndex = 50;
      this.BrowseForRateFile.Text = "&Browse...";
      this.BrowseForRateFile.UseVisualStyleBackColor = true;
      this.BrowseForRateFile.Click += new System.EventHandler(this.BrowseForRateFile_Click);
      // 
      // InputFile
      // 
      this.InputFile.Location = new System.Drawing.Point(110, 30);
      this.InputFile.Name = "InputFile";
      this.InputFile.Size = new System.Drawing.Size(341, 20);
      this.InputFile.TabIndex = 49;
      // 
      // label11
      // 
      this.label11.AutoSize = true;
      this.label11.Location = new System.Drawing.Point(12, 30);
      this.label11.Name = "label11";
      this.label11.Size = new System.Drawing.Size(50, 13);
      this.label11.TabIndex = 51;
      this.label11.Text = "Input File";
      // 
      // EffectiveDate
      // 
      this.EffectiveDate.Location = new System.Drawing.Point(110, 70);
      this.EffectiveDate.Name = "EffectiveDate";
      this.EffectiveDate.Size = new System.Drawing.Size(200, 20);
      this.EffectiveDate.TabIndex = 53;
      this.EffectiveDate.Value = new System.DateTime(2013, 3, 28, 9, 5, 40, 0);
      // 
      // label3
      // 
      this.label3.AutoSize = true;
      this.label3.Location = new System.Drawing.Point(15, 70);
      this.label3.Name = "label3";
      this.label3.Size = new System.Drawing.Size(75, 13);
      this.label3.TabIndex = 52;
      this.label3.Text = "Effective Date";
      // 
      // CloseForm
      // 
      this.CloseForm.Location = new System.Drawing.Point(336, 269);
      this.CloseForm.Name = "CloseForm";
      this.CloseForm.Size = new System.Drawing.Size(75, 23);
      this.CloseForm.TabIndex = 56;
      this.CloseForm.Text = "&Close";
      this.CloseForm.UseVisualStyleBackColor = true;
      this.CloseForm.Click += new System.EventHandler(this.CloseForm_Click);
      // 
      // LoadData
      // 
      this.LoadData.Enabled = false;
      this.LoadData.Location = new System.Drawing.Point(255, 269);
      this.LoadData.Name = "LoadData";
      this.LoadData.Size = new System.Drawing.Size(75, 23);
      this.LoadData.TabIndex = 55;
      this.LoadData.Text = "&Load";
      this.LoadData.UseVisualStyleBackColor = true;
      this.LoadData.Click += new System.EventHandler(this.LoadData_Click);
      // 
      // label4
      // 
      this.label4.AutoSize = true;
      this.label4.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
      this.label4.Location = new System.Drawing.Point(15, 196);
      this.label4.Name = "label4";
      this.label4.Size = new System.Drawing.Size(548, 13);
      this.label4.TabIndex = 57;
      this.label4.Text = "WeltaZo is not responsible for the accuracy or completeness of externally" +
    " provided data.";
      // 
      // IAgree
      // 
      this.IAgree.AutoSize = true;
      this.IAgree.Location = new System.Drawing.Point(110, 225);
      this.IAgree.Name = "IAgree";
      this.IAgree.Size = new System.Drawing.Size(143, 17);
      this.IAgree.TabIndex = 54;
      this.IAgree.Text = "I agree, continue loading";
      this.IAgree.UseVisualStyleBackColor = true;
      this.IAgree.CheckedChanged += new System.EventHandler(this.IAgree_CheckedChanged);
      // 
      // LoadRates
      // 
      this.LoadRates.AutoSize = true;
      this.LoadRates.Checked = true;
      this.LoadRates.Location = new System.Drawing.Point(30, 130);
      this.LoadRates.Name = "LoadRates";
      this.LoadRates.Size = new System.Drawing.Size(129, 17);
      this.LoadRates.TabIndex = 58;
      this.LoadRates.TabStop = true;
      this.LoadRates.Tag = "1";
      this.LoadRates.Text = "Load Published Rates";
      this.LoadRates.UseVisualStyleBackColor = true;
      // 
      // LoadZones
      // 
      this.LoadZones.AutoSize = true;
      this.LoadZones.Location = new System.Drawing.Point(210, 130);
      this.LoadZones.Name = "LoadZones";
      this.LoadZones.Size = new System.Drawing.Size(82, 17);
      this.LoadZones.TabIndex = 59;
      this.LoadZones.Tag = "2";
      this.LoadZones.Text = "Load Zones";
      this.LoadZones.UseVisualStyleBackColor = true;
      this.LoadZones.CheckedChanged += new System.EventHandler(this.LoadZones_CheckedChanged);
      // 
      // LoadRoutes
      // 
      this.LoadRoutes.AutoSize = true;
      this.LoadRoutes.Location = new System.Drawing.Point(340, 130);
      this.LoadRoutes.Name = "LoadRoutes";
      this.LoadRoutes.Size = new System.Drawing.Size(86, 17);
      this.LoadRoutes.TabIndex = 60;
      this.LoadRoutes.Tag = "3";
      this.LoadRoutes.Text = "Load Routes";
      this.LoadRoutes.UseVisualStyleBackColor = true;
      // 
      // ViewFormat
      // 
      this.ViewFormat.Location = new System.Drawing.Point(460, 127);
      this.ViewFormat.Name = "ViewFormat";
      this.ViewFormat.Size = new System.Drawing.Size(75, 23);
      this.ViewFormat.TabIndex = 61;
      this.ViewFormat.Text = "&View Format";
      this.ViewFormat.UseVisualStyleBackColor = true;
      this.ViewFormat.Click += new System.EventHandler(this.ViewFormat_Click);
      // 
      // PackageRatedGenericCarrierImport
      // 
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.ClientSize = new System.Drawing.Size(590, 313);
      this.Controls.Add(this.ViewFormat);
      this.Controls.Add(this.LoadRoutes);
      this.Controls.Add(this.LoadZones);
      this.Controls.Add(this.LoadRates);
      this.Controls.Add(this.CloseForm);
      this.Controls.Add(this.LoadData);
      this.Controls.Add(this.label4);
      this.Controls.Add(this.IAgree);
      this.Controls.Add(this.EffectiveDate);
      this.Controls.Add(this.label3);
      this.Controls.Add(this.BrowseForRateFile);
      this.Controls.Add(this.InputFile);
      this.Controls.Add(this.label11);
      this.Name = "PackageRatedGenericCarrierImport";
      this.Text = "Package Rated Generic Carrier Import";
      this.Load += new System.EventHandler(this.PackageRatedGenericCarrierImport_Load);
      this.ResumeLayout(false);
      this.PerformLayout();

		}
		#endregion
	}
}
