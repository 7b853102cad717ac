/*
 * Imports DHL eCommerce sort codes from a CSV file into the rstRouteDHLeC table, on a background
 * worker, behind a small progress form. The form's Load event starts the worker. The worker builds
 * an 11-column table in memory and fills it from the file. It then truncates, loads and reindexes
 * the database table inside one transaction, rolling back on any failure. When the worker
 * finishes, OnCompleted shows the final status, waits one second, closes the form and raises
 * OnCommandCompleted.
 */
using System;
using System.Data;
using System.Data.OleDb;
using System.IO;
using System.ComponentModel;
using System.Windows.Forms;

namespace WeltaZo.Setup.Database.Import
{
	public class DhlSortCodeLoader : Form
	{
		private IContainer components;
		private Button Cancel;
		private Label Description;
		private Label Status;
		private PictureBox pictureBox1;
		public delegate void CommandCompleted(object sender, CommandEventArgs e);
		/// <summary>
		/// Raised after the form has closed. Success is false only when the worker ended with an
		/// error, so a cancelled run also reports true.
		/// </summary>
		public event CommandCompleted OnCommandCompleted;

		readonly string connectionString;
		readonly FileInfo source;

		public BackgroundWorker worker;

		#region Construction and Loading 

		public DhlSortCodeLoader(FileInfo source, string connectionString)
		{
			this.InitializeComponent();
			this.source = source;
			this.connectionString = connectionString;
			this.Description.Text = "Importing DHL eCommerce Sort Codes";
		}
		private void Cancel_Click(object sender, EventArgs e)
		{
			worker.CancelAsync();
		}
		private void Loader_Load(object sender, EventArgs e)
		{
			this.LoadRates();
		}
		private void LoadRates()
		{
			worker = new BackgroundWorker();
			worker.WorkerReportsProgress = true;
			worker.WorkerSupportsCancellation = true;
			worker.RunWorkerCompleted += this.OnCompleted;
			worker.DoWork += this.DoWorkStageAndLoad;
			this.UpdateStatus("Status: In Progress");
			this.Cancel.Enabled = true;
			// The worker is started from the Load handler on the UI thread, so RunWorkerCompleted
			// comes back on that thread and OnCompleted can set labels directly.
			worker.RunWorkerAsync();
		}
		private void DoWorkStageAndLoad(object sender, DoWorkEventArgs e)
		{
			// Cancellation is checked only here, before the file is read. A request made later
			// lets the import run to the end.
			if (worker.CancellationPending)
			{
				e.Cancel = true;
				return;
			}
			using (var data = MakeSortCodeTable())
			{
				this.FillWithSortCodes(source, data);
				using (var loader = new DataLoader(connectionString))
				{
					loader.BeginTransaction();

					try
					{
						loader.Execute("truncate table rstRouteDHLeC");
						loader.Load("rstRouteDHLeC", data);
						loader.Execute("ALTER INDEX ALL on rstRouteDHLeC REBUILD");
						loader.CommitTransaction();
					}
					catch
					{
						loader.RollbackTransaction();
						// The rethrow lets BackgroundWorker place the exception in
						// completedArgs.Error, which OnCompleted shows as "Failed".
						throw;
					}
				}
			}
		}

		private DataTable MakeSortCodeTable()
		{
			return new DataTable("rstRouteDHLeC")
			{
				Columns =
				{
					new DataColumn("Location", typeof (string)),		//1
					new DataColumn("Product", typeof (string)),			//2
					new DataColumn("MailType", typeof (string)),		//3
					new DataColumn("ZipCode", typeof (string)),			//4
					new DataColumn("E1", typeof (string)),				//5
					new DataColumn("E2", typeof(string)),				//6
					new DataColumn("E3", typeof (string)),				//7
					new DataColumn("E4", typeof (string)),				//8
					new DataColumn("E5", typeof (string)),				//9
					new DataColumn("E6", typeof (string)),				//10
					new DataColumn("E7", typeof (string))				//11
				}
			};
		}

		private void FillWithSortCodes(FileInfo source, DataTable target)
		{
			// A null or missing file leaves the table empty, so the import still truncates
			// rstRouteDHLeC and loads no rows.
			if (source != null && source.Exists)
			{
				using (var reader = new StreamReader(source.FullName))
				{
					var parser = new CsvReader(reader, 1); // skip header
					while (!parser.EndOfStream)
					{
						var data = parser.GetNextRow();
						if (data.Length == 0) continue;
						if (data.Length == 11)
						{
							target.LoadDataRow(data, true);							
						}
						else if (data.Length == 10)
						{							
							// A 10-field row is padded to 11 entries, so the last column, E7, is
							// left null while the ten fields fill Location through E6.
							var extended = new string[11];
							Array.Copy(data, extended, data.Length);
							target.LoadDataRow(extended, true);
						}
						else
						{
							// Any other field count stops the import before the transaction
							// begins, so the database table is not touched.
							throw new Exception("Invalid data row: " + string.Join(",", data));
						}
					}
				}
			}
		}
		private void OnCompleted(object sender, RunWorkerCompletedEventArgs completedArgs)
		{
			var finishedArgs = new CommandEventArgs();
			if (completedArgs.Error != null)
			{
				finishedArgs.Success = false;
				finishedArgs.Error = completedArgs.Error;
				this.Status.Text = "Status: Failed";
			}
			else if (completedArgs.Cancelled)
			{
				this.Status.Text = "Status: Cancelled";
				finishedArgs.Success = true;
			}
			else
			{
				this.Status.Text = "Status: Completed";
				finishedArgs.Success = true;
			}
			this.Cancel.Enabled = false;

			// force a delay so it appears the users is being given time to read the results
			System.Threading.Thread.Sleep(1000);

			// close the form to show the user the command is done
			this.Close();
			// communicate that action is complete and success or failure when this form was showen by a MDIChild process
			if (OnCommandCompleted != null)
			{
				OnCommandCompleted(this, finishedArgs);
			}
		}
		/// <summary>
		/// Called from a worker thread, it re-invokes itself on the label's UI thread and returns;
		/// on that thread it sets the text directly.
		/// </summary>
		public void UpdateStatus(string message)
		{
			if (this.Status.InvokeRequired)
			{
				this.Status.Invoke(new UpdateStatusCallback(UpdateStatus), new object[] { message });
				return;
			}
			this.Status.Text = message;
		}
		public delegate void UpdateStatusCallback(string message);
		#endregion

		#region UI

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
			System.ComponentModel.ComponentResourceManager resources =
				new System.ComponentModel.ComponentResourceManager(typeof(FreightRateLoader));
			this.Cancel = new System.Windows.Forms.Button();
			this.Description = new System.Windows.Forms.Label();
			this.Status = new System.Windows.Forms.Label();
			this.pictureBox1 = new System.Windows.Forms.PictureBox();
			((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
			this.SuspendLayout();
			// 
			// Cancel
			// 
			this.Cancel.Location = new System.Drawing.Point(271, 100);
			this.Cancel.Name = "Cancel";
			this.Cancel.Size = new System.Drawing.Size(75, 23);
			this.Cancel.TabIndex = 1;
			this.Cancel.Text = "&Cancel";
			this.Cancel.UseVisualStyleBackColor = true;
			this.Cancel.Click += new System.EventHandler(this.Cancel_Click);
			// 
			// Description
			// 
			this.Description.AutoSize = true;
			this.Description.Location = new System.Drawing.Point(13, 13);
			this.Description.Name = "Description";
			this.Description.Size = new System.Drawing.Size(63, 13);
			this.Description.TabIndex = 2;
			this.Description.Text = "Description ";
			// 
			// Status
			// 
			this.Status.AutoSize = true;
			this.Status.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.Status.Location = new System.Drawing.Point(14, 40);
			this.Status.Name = "Status";
			this.Status.Size = new System.Drawing.Size(0, 13);
			this.Status.TabIndex = 3;
			// 
			// pictureBox1
			// 
			this.pictureBox1.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox1.Image")));
			this.pictureBox1.Location = new System.Drawing.Point(19, 73);
			this.pictureBox1.Name = "pictureBox1";
			this.pictureBox1.Size = new System.Drawing.Size(100, 50);
			this.pictureBox1.TabIndex = 4;
			this.pictureBox1.TabStop = false;
			// 
			// FreightRateLoader
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(375, 135);
			this.ControlBox = false;
			this.Controls.Add(this.pictureBox1);
			this.Controls.Add(this.Status);
			this.Controls.Add(this.Description);
			this.Controls.Add(this.Cancel);
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.Name = "FreightRateLoader";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Progress";
			this.Load += new System.EventHandler(this.Loader_Load);
			((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion


		#endregion

	}
}
