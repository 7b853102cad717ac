/*
 * Shows a small progress window while a DbCommand runs off the UI thread. The constructor wires
 * the worker and fills in the description, and Execute starts the worker. OnCompleted runs back on
 * the thread that started the worker: it turns the result into CommandEventArgs, closes the window
 * and raises OnCommandCompleted.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using WeltaZo.Setup.Database.Import;

namespace WeltaZo.Setup.Database
{
	/// <summary>
	/// Progress window that runs one DbCommand on a background worker. Once the command ends it
	/// closes itself and raises OnCommandCompleted on the UI thread with the outcome, the command's
	/// last action and its connection string.
	/// </summary>
	public class CommandExecutor : Form
	{
		public delegate void CommandCompleted(object sender, CommandEventArgs e);
		public event CommandCompleted OnCommandCompleted;

		private readonly DbCommand command;
		private readonly BackgroundWorker worker = new BackgroundWorker();
		private Label Description;
		private Label Status;

		public CommandExecutor(DbCommand command)
		{
			this.InitializeComponent();
			this.command = command;
			this.Description.Text = command.CommandDescription;
			// An exception thrown by Execute is not rethrown here; the worker hands it to
			// OnCompleted as Error, which is how Success becomes false.
			worker.DoWork += (sender, e) => this.command.Execute();
			worker.RunWorkerCompleted += this.OnCompleted;
		}

		public void Execute()
		{
			this.Status.Text = "Status: In Progress";
			worker.RunWorkerAsync();
		}

		private void OnCompleted(object sender, RunWorkerCompletedEventArgs completedArgs)
		{
			var args = new CommandEventArgs
			{
				Success = completedArgs.Error == null,
				Error = completedArgs.Error,
				LastAction = command.LastAction,
				ConnectionString = command.ToString()
			};
			this.Status.Text = args.Success ? "Status: Completed" : "Status: Failed";
			// Close comes before the event, so handlers run after the window is already gone.
			this.Close();
			if (OnCommandCompleted != null)
			{
				OnCommandCompleted(this, args);
			}
		}

		private void InitializeComponent()
		{
			this.Description = new Label();
			this.Status = new Label();
			this.SuspendLayout();
			this.Description.AutoSize = true;
			this.Description.Location = new System.Drawing.Point(13, 13);
			this.Description.Name = "Description";
			this.Status.AutoSize = true;
			this.Status.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold);
			this.Status.Location = new System.Drawing.Point(14, 40);
			this.Status.Name = "Status";
			this.ClientSize = new System.Drawing.Size(375, 80);
			this.ControlBox = false;
			this.Controls.Add(this.Status);
			this.Controls.Add(this.Description);
			this.Name = "CommandExecutor";
			this.ShowInTaskbar = false;
			this.Text = "Progress";
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}
