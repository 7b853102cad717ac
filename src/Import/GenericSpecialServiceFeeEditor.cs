/*
 * Shows a generic carrier's special service fees through three cascading drop-downs and a grid.
 * Load fills the carrier list and selects the first carrier. Each selection change reloads the
 * next level through GenericSpecialServiceFeeEditorHelper: the carrier gives services, a service
 * gives special services, and a special service gives its current and future fee rows. When a
 * level comes back empty, its list is replaced by a single message string and the grid is hidden.
 * The lower levels then read that string as no selection. Double-clicking a fee row opens a modal
 * child editor for that row, then reloads the grid.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.OleDb;
using System.Windows.Forms;

namespace WeltaZo.Setup.Database.Import
{
	public class GenericSpecialServiceFeeEditor : ImportForm
	{
		private IContainer components;
		protected ComboBox CarrierList;
		protected Label label1;
		protected ComboBox ServicesList;
		protected Label label2;
		protected ComboBox SpecialServicesList;
		protected Label label3;
		private ListView CurrentAndFutureDataListView;
		private Button CloseForm;

		/// <summary>
		/// Grid columns are added after InitializeComponent has created the grid. Data is loaded
		/// only when the Load event fires.
		/// </summary>
		public GenericSpecialServiceFeeEditor(string connectionString) : base(connectionString)
		{
			InitializeComponent();
			InitCurrentAndFutureDataListView();
		}

		/// <summary>
		/// Loads a list of services for the specified carrier.
		/// 
		/// Load the special services if one service exist, else force empty special services list.
		/// </summary>
		private void LoadServices()
		{
			GenericSpecialServiceFeeEditorHelper helper = new GenericSpecialServiceFeeEditorHelper(connectionString);
			// CarrierList is bound only to the helper's carriers, so its selected item is read as
			// a CarrierCode.
			CarrierCode selectedCarrier = CarrierList.SelectedItem as CarrierCode;
			ServicesList.DataSource = helper.GetServices(selectedCarrier.CarrierAbbreviation);

			// Display member and first selection are set only when services exist.
			// LoadSpecialServices is then called so the lower levels follow the new carrier.
			if (ServicesList.Items.Count > 0)
			{
				ServicesList.DisplayMember = "ServicesDisplay";
				ServicesList.SelectedIndex = 0;
				LoadSpecialServices();
			}
			else
			{
				// The message string becomes the data source so the drop-down shows why it is
				// empty. Being a string, its item casts to null further down.
				List<string> errorDisplayData = new List<string>();
				errorDisplayData.Add("No special services for this service.");
				ServicesList.DataSource = errorDisplayData;
				HideListView();
			}
		}

		/// <summary>
		/// Loads a list of services codes for the specified service code.
		/// 
		/// Load the service codes if one special service code exist, else force empty service code list.
		/// </summary>
		private void LoadSpecialServices()
		{
			GenericSpecialServiceFeeEditorHelper helper = new GenericSpecialServiceFeeEditorHelper(connectionString);
			CarrierServiceCode selectedCarrierService = ServicesList.SelectedItem as CarrierServiceCode;
			// The message list that replaces an empty service list holds no service, so no special service.
			SpecialServicesList.DataSource = selectedCarrierService == null ? new List<CarrierServiceCodeSpecialService>() : helper.GetSpecialServices(selectedCarrierService);

			if (SpecialServicesList.Items.Count > 0)
			{
				SpecialServicesList.DisplayMember = "SpecialServicesDisplay";
				SpecialServicesList.SelectedIndex = 0;
				// The grid is shown before it is filled, which undoes a hide left by an earlier
				// empty level.
				ShowListView();
				LoadSpecialServiceDataList();
			}
			else
			{
				List<string> errorDisplayData = new List<string>();
				errorDisplayData.Add("No special services for this service.");
				SpecialServicesList.DataSource = errorDisplayData;
				HideListView();
			}

		}

		private void LoadSpecialServiceDataList()
		{
			// Clear all entries
			CurrentAndFutureDataListView.Items.Clear();

			// Set the data for display.
			GenericSpecialServiceFeeEditorHelper helper = new GenericSpecialServiceFeeEditorHelper(connectionString);
			CarrierServiceCodeSpecialService selectedCarrierServiceCodeAndSpecialService = SpecialServicesList.SelectedItem as CarrierServiceCodeSpecialService;
			// The message list that replaces an empty special service list holds no special service.
			if (selectedCarrierServiceCodeAndSpecialService == null) return;
			List<SpecialServiceFeeData> specialServiceCurrentAndFutureData = helper.GetCurrentAndFutureSpecialServiceData(selectedCarrierServiceCodeAndSpecialService);

			// 95 is the width the minimum and maximum columns get in
			// InitCurrentAndFutureDataListView, so a non-flat first row shows them again after a
			// flat one hid them.
			int columnWidth = 95;
			// The first row's charge type sets the widths for every row. For "F" the minimum and
			// maximum columns shrink to zero width, which hides them. With no rows the grid stays empty.
			if (specialServiceCurrentAndFutureData.Count > 0 && specialServiceCurrentAndFutureData[0].ChargeType == "F") columnWidth = 0;
			SetCurrentAndFutureDataListViewColumnWidth(columnWidth);
			string[] rowData;
			// Each fee becomes seven cells in column order. Any flag other than "S" shows as
			// Package. Each amount drops its last two characters, so "10.0000" would show as
			// "10.00".
			foreach (SpecialServiceFeeData specialServiceData in specialServiceCurrentAndFutureData)
			{
				// Format the data as string array Ex. { "Shipment", "Flat", "10.00", "0.00", "99999.99", "2/29/2008 9:50 PM" };
				rowData = new string[] { (specialServiceData.ShipmentPackageFlag == "S" ? "Shipment" : "Package"),
															GenericSpecialServiceFeeEditorHelper.GetChargeTypeDescription(specialServiceData.ChargeType),
															specialServiceData.ChargeFee.Substring(0, (specialServiceData.ChargeFee.Length - 2)),
															specialServiceData.MinimumCharge.Substring(0, (specialServiceData.MinimumCharge.Length - 2)),
															specialServiceData.MaximumCharge.Substring(0, (specialServiceData.MaximumCharge.Length - 2)),
															specialServiceData.EffectiveDate,
															specialServiceData.ExpirationDate };

				// Load the view
				CurrentAndFutureDataListView.Items.Add(new ListViewItem(rowData));
			}
		}

		/// <summary>
		/// Each drop-down handler reloads its own level and those below it. LoadServices and
		/// LoadSpecialServices carry the cascade further themselves.
		/// </summary>
		private void CarrierList_SelectedIndexChanged(object sender, EventArgs e)
		{
			LoadServices();
		}

		private void ServicesList_SelectIndexChanged(object sender, EventArgs e)
		{
			LoadSpecialServices();
		}

		private void SpecialServicesList_SelectedIndexChanged(object sender, EventArgs e)
		{
			LoadSpecialServiceDataList();
		}

		private void CurrentAndFutureDataListView_ColumnWidthChanging(object sender, ColumnWidthChangingEventArgs e)
		{
			// Prevent users from changing the column width.
			e.Cancel = true;
			// Setting NewWidth back to the current width, along with Cancel, keeps every column
			// fixed while a header is dragged. This also keeps zero-width minimum and maximum
			// columns hidden.
			e.NewWidth = CurrentAndFutureDataListView.Columns[e.ColumnIndex].Width;
		}

		private void CurrentAndFutureDataListView_DoubleClick(object sender, EventArgs e)
		{
			// MultiSelect is off, so SelectedItems[0] is the one selected row. Its seven cell
			// texts, read in column order, become the fee data passed to the child editor.
			CarrierServiceCodeSpecialService carrierServiceCodeSpecialService = SpecialServicesList.SelectedItem as CarrierServiceCodeSpecialService;
			ListViewItem listViewItem = CurrentAndFutureDataListView.SelectedItems[0];
			SpecialServiceFeeData specialServiceFeeData = new SpecialServiceFeeData(
				listViewItem.SubItems[0].Text,
				listViewItem.SubItems[1].Text,
				listViewItem.SubItems[2].Text,
				listViewItem.SubItems[3].Text,
				listViewItem.SubItems[4].Text,
				listViewItem.SubItems[5].Text,
				listViewItem.SubItems[6].Text);


			// The child is shown modally and disposed when it closes. The grid is then rebuilt
			// from the helper, so it reflects the database at that point.
			using (GenericSpecialServiceFeeEditorChild childForm = new GenericSpecialServiceFeeEditorChild(
				new SpecialServiceFeeEditData(carrierServiceCodeSpecialService, specialServiceFeeData), connectionString))
			{
				childForm.ShowDialog();

			}

			LoadSpecialServiceDataList();
		}

		private void CloseForm_Click(object sender, EventArgs e)
		{
			this.Close();
		}

		private void GenericSpecialServiceFeeEditor_Load(object sender, EventArgs e)
		{
			// Load up the carriers
			GenericSpecialServiceFeeEditorHelper helper = new GenericSpecialServiceFeeEditorHelper(connectionString);
			CarrierList.DataSource = helper.GetCarriers();
			CarrierList.DisplayMember = "CarriersDisplay";
			// Selecting the first carrier starts the cascade down to services, special services
			// and fee rows. With no generic carrier there is nothing to select.
			if (CarrierList.Items.Count == 0) return;
			// Binding a non-empty list already selects the first item. Setting index 0 again
			// raises no change event, so LoadServices is called directly.
			CarrierList.SelectedIndex = 0;
			LoadServices();
		}

		private void InitCurrentAndFutureDataListView()
		{
			// This column order fixes the SubItems indexes read on double-click and the indexes 3
			// and 4 resized by SetCurrentAndFutureDataListViewColumnWidth.
			CurrentAndFutureDataListView.Columns.Add("Apply To", 60, HorizontalAlignment.Left);
			CurrentAndFutureDataListView.Columns.Add("Charge Type", 75, HorizontalAlignment.Left);
			CurrentAndFutureDataListView.Columns.Add("Charge Fee", 70, HorizontalAlignment.Right);
			CurrentAndFutureDataListView.Columns.Add("Minimum Charge", 95, HorizontalAlignment.Right);
			CurrentAndFutureDataListView.Columns.Add("Maximum Charge", 95, HorizontalAlignment.Right);
			CurrentAndFutureDataListView.Columns.Add("Effective Date", 150, HorizontalAlignment.Right);
			CurrentAndFutureDataListView.Columns.Add("Expiration Date", 150, HorizontalAlignment.Right);
		}

		/// <summary>
		/// Only the minimum and maximum charge columns change; a width of zero hides them.
		/// </summary>
		private void SetCurrentAndFutureDataListViewColumnWidth(int width)
		{
			CurrentAndFutureDataListView.Columns[3].Width = width;
			CurrentAndFutureDataListView.Columns[4].Width = width;
		}

		private void ShowListView()
		{
			CurrentAndFutureDataListView.Visible = true;
		}

		private void HideListView()
		{
			CurrentAndFutureDataListView.Visible = false;
		}

		#region Dispose
		protected override void Dispose(bool disposing)
		{
			if (disposing && (this.components != null))
			{
				this.components.Dispose();
			}
			base.Dispose(disposing);
		}
		#endregion

		#region Initialize Component
		private void InitializeComponent()
		{
			this.CarrierList = new System.Windows.Forms.ComboBox();
			this.label1 = new System.Windows.Forms.Label();
			this.ServicesList = new System.Windows.Forms.ComboBox();
			this.label2 = new System.Windows.Forms.Label();
			this.SpecialServicesList = new System.Windows.Forms.ComboBox();
			this.label3 = new System.Windows.Forms.Label();
			this.CurrentAndFutureDataListView = new System.Windows.Forms.ListView();
			this.CloseForm = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// CarrierList
			// 
			this.CarrierList.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.CarrierList.FormattingEnabled = true;
			this.CarrierList.Location = new System.Drawing.Point(110, 20);
			this.CarrierList.Name = "CarrierList";
			this.CarrierList.Size = new System.Drawing.Size(425, 21);
			this.CarrierList.TabIndex = 47;
			this.CarrierList.SelectedIndexChanged += new System.EventHandler(this.CarrierList_SelectedIndexChanged);
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(15, 25);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(37, 13);
			this.label1.TabIndex = 48;
			this.label1.Text = "Carrier";
			// 
			// ServicesList
			// 
			this.ServicesList.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.ServicesList.FormattingEnabled = true;
			this.ServicesList.Location = new System.Drawing.Point(110, 60);
			this.ServicesList.Name = "ServicesList";
			this.ServicesList.Size = new System.Drawing.Size(425, 21);
			this.ServicesList.TabIndex = 49;
			this.ServicesList.SelectedIndexChanged += new System.EventHandler(this.ServicesList_SelectIndexChanged);
			// 
			// label2
			// 
			this.label2.AutoSize = true;
			this.label2.Location = new System.Drawing.Point(15, 65);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(43, 13);
			this.label2.TabIndex = 50;
			this.label2.Text = "Service";
			// 
			// SpecialServicesList
			// 
			this.SpecialServicesList.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.SpecialServicesList.FormattingEnabled = true;
			this.SpecialServicesList.Location = new System.Drawing.Point(110, 100);
			this.SpecialServicesList.Name = "SpecialServicesList";
			this.SpecialServicesList.Size = new System.Drawing.Size(425, 21);
			this.SpecialServicesList.TabIndex = 51;
			this.SpecialServicesList.SelectedIndexChanged += new System.EventHandler(this.SpecialServicesList_SelectedIndexChanged);
			// 
			// label3
			// 
			this.label3.AutoSize = true;
			this.label3.Location = new System.Drawing.Point(15, 105);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(81, 13);
			this.label3.TabIndex = 52;
			this.label3.Text = "Special Service";
			// 
			// CurrentAndFutureDataListView
			// 
			this.CurrentAndFutureDataListView.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.CurrentAndFutureDataListView.FullRowSelect = true;
			this.CurrentAndFutureDataListView.GridLines = true;
			this.CurrentAndFutureDataListView.Location = new System.Drawing.Point(15, 140);
			this.CurrentAndFutureDataListView.MultiSelect = false;
			this.CurrentAndFutureDataListView.Name = "CurrentAndFutureDataListView";
			this.CurrentAndFutureDataListView.Size = new System.Drawing.Size(700, 100);
			this.CurrentAndFutureDataListView.TabIndex = 53;
			this.CurrentAndFutureDataListView.UseCompatibleStateImageBehavior = false;
			this.CurrentAndFutureDataListView.View = System.Windows.Forms.View.Details;
			this.CurrentAndFutureDataListView.ColumnWidthChanging += new System.Windows.Forms.ColumnWidthChangingEventHandler(this.CurrentAndFutureDataListView_ColumnWidthChanging);
			this.CurrentAndFutureDataListView.DoubleClick += new System.EventHandler(this.CurrentAndFutureDataListView_DoubleClick);
			// 
			// CloseForm
			// 
			this.CloseForm.Location = new System.Drawing.Point(575, 265);
			this.CloseForm.Name = "CloseForm";
			this.CloseForm.Size = new System.Drawing.Size(75, 23);
			this.CloseForm.TabIndex = 54;
			this.CloseForm.Text = "&Close";
			this.CloseForm.UseVisualStyleBackColor = true;
			this.CloseForm.Click += new System.EventHandler(this.CloseForm_Click);
			// 
			// GenericSpecialServiceFeeEditor
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(734, 312);
			this.Controls.Add(this.CloseForm);
			this.Controls.Add(this.CurrentAndFutureDataListView);
			this.Controls.Add(this.SpecialServicesList);
			this.Controls.Add(this.label3);
			this.Controls.Add(this.ServicesList);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.CarrierList);
			this.Controls.Add(this.label1);
			this.Name = "GenericSpecialServiceFeeEditor";
			this.Text = "Generic Carrier Special Service Fee Editor";
			this.Load += new System.EventHandler(this.GenericSpecialServiceFeeEditor_Load);
			this.ResumeLayout(false);
			this.PerformLayout();
		}
		#endregion
	}
}
