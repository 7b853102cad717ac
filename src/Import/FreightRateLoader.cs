/*
 * Runs one import action on a BackgroundWorker while a modal dialog shows its progress. The
 * constructor stores the request and sets the description. The Load event then attaches the DoWork
 * handler matching request.Action and starts the worker. Handlers report status through
 * UpdateStatus from the worker thread. OnCompleted turns the outcome into a CommandEventArgs,
 * closes the dialog and then raises OnCommandCompleted.
 */
using System;
using System.ComponentModel;
using System.Threading;
using System.Windows.Forms;

namespace WeltaZo.Setup.Database.Import
{
    public partial class FreightRateLoader : Form
    {
        public delegate void CommandCompleted(object sender, CommandEventArgs e);
        public event CommandCompleted OnCommandCompleted;
        private readonly FreightRateImportRequest request;
        /// <summary>
        /// Created in LoadRates when the dialog loads, and shared by the DoWork handlers and
        /// Cancel_Click.
        /// </summary>
        public BackgroundWorker worker;
        public delegate void UpdateStatusCallback(string message);

        public FreightRateLoader(FreightRateImportRequest request)
        {
            InitializeComponent();
            this.request = request;
            Description.Text = GetDescription();
        }

        private string GetDescription()
        {
            // Any action other than StageOnly or LoadOnly falls through to the stage-and-load
            // caption.
            if(request.Action == LoadAction.StageOnly)
            {
                return "Staging (import) rates";
            }
            if(request.Action == LoadAction.LoadOnly)
            {
                return "Load staged rates in WeltaZo";
            }
            return "Stage (import) and load rates into WeltaZo";
        }

        private void Loader_Load(object sender, EventArgs e)
        {
            LoadRates();
        }

        private void LoadRates()
        {
            // WorkerSupportsCancellation must be true, or CancelAsync in Cancel_Click throws
            // InvalidOperationException.
            worker = new BackgroundWorker();
            worker.WorkerReportsProgress = true;
            worker.WorkerSupportsCancellation = true;
            worker.RunWorkerCompleted += OnCompleted;
            // Each of the three action values attaches exactly one DoWork handler, so the worker
            // runs only that action's steps.
            if (request.Action == LoadAction.StageOnly)
            {
                worker.DoWork += DoWorkStageOnly;
            }
            if (request.Action == LoadAction.LoadOnly)
            {
                worker.DoWork += DoWorkLoadOnly;
            }
            if (request.Action == LoadAction.StageAndLoad)
            {
                worker.DoWork += DoWorkStageAndLoad;                
            }
            UpdateStatus("Status: In Progress");
            Cancel.Enabled = true;
            worker.RunWorkerAsync();
        }

        private void DoWorkStageOnly(object sender, DoWorkEventArgs e)
        {
            // Cancellation is cooperative. CancellationPending is checked only between steps, so a
            // step already running finishes rather than being interrupted. Setting e.Cancel makes
            // RunWorkerCompleted report Cancelled.
            if (worker.CancellationPending)
            {
                e.Cancel = true;
                return;
            }
            
            UpdateStatus("Status: In Progress - load stage table");
            var helper = new FreightRateStagingHelper(request.ConnectionString);
            helper.StageRates(request.FileToLoad, request.FreightCompanyName,request.DestinationCountryName,request.RateEffectiveDate);
        }

        private void DoWorkLoadOnly(object sender, DoWorkEventArgs e)
        {
            if (worker.CancellationPending)
            {
                e.Cancel = true;
                return;
            }

            UpdateStatus("Status: In Progress - load freight rate table");
            var helper = new FreightRateLoadingHelper(request.ConnectionString);
            helper.LoadRates(request.FileToLoad, request.FreightCompanyName, request.DestinationCountryName, request.RateEffectiveDate);

            if (worker.CancellationPending)
            {
                e.Cancel = true;
                return;
            }

            UpdateStatus("Status: Loaded - building indexes");
            var indexHelper = new FreightRateIndexHelper(request.ConnectionString);
            indexHelper.Build();

            // Checked even after the last step, so a cancel requested during the index build still
            // reports the run as cancelled although every step finished.
            if (worker.CancellationPending)
            {
                e.Cancel = true;
                return;
            }
        }

        private void DoWorkStageAndLoad(object sender, DoWorkEventArgs e)
        {

            // Steps run in fixed order: staging, then loading, then the index build; a cancel
            // request between them stops before the next step.
            if (worker.CancellationPending)
            {
                e.Cancel = true;
                return;
            }

            UpdateStatus("Status: In Progress - load stage table");
            var stager = new FreightRateStagingHelper(request.ConnectionString);
            stager.StageRates(request.FileToLoad, request.FreightCompanyName, request.DestinationCountryName, request.RateEffectiveDate);

            if (worker.CancellationPending)
            {
                e.Cancel = true;
                return;
            }
            UpdateStatus("Status: In Progress - load freight rate table");
            var loader = new FreightRateLoadingHelper(request.ConnectionString);
            loader.LoadRates(request.FileToLoad, request.FreightCompanyName, request.DestinationCountryName, request.RateEffectiveDate);

            if (worker.CancellationPending)
            {
                e.Cancel = true;
                return;
            }

            UpdateStatus("Status: Loaded - building indexes");
            var indexHelper = new FreightRateIndexHelper(request.ConnectionString);
            indexHelper.Build();

            if (worker.CancellationPending)
            {
                e.Cancel = true;
                return;
            }

        }

        private void OnCompleted(object sender, RunWorkerCompletedEventArgs completedArgs)
        {
            // Runs on the UI thread, so Status is set directly. A non-null Error means a handler
            // threw, and it is reported as a failure whatever Cancelled says.
            var args = new CommandEventArgs();
            
            if (completedArgs.Error != null)
            {
                args.Success = false;
                args.Error = completedArgs.Error;
                Status.Text = "Status: Failed";
            }
            else
            {
                if (completedArgs.Cancelled)
                {
                    Status.Text = "Status: Cancelled";
                    // A cancelled run skipped steps, so it is not reported as a success.
                    args.Success = false;
                }
                else
                {
                    Status.Text = "Status: Completed";
                    args.Success = true;
                }
            }
            Cancel.Enabled = false;
            // Pauses one second on the UI thread, closes the dialog, and only then raises
            // OnCommandCompleted, so the subscriber runs while the dialog is closing.
            Thread.Sleep(1000);
            Close();
            if(OnCommandCompleted != null)
            {
                OnCommandCompleted(this,args);
            }
        }

        private void Cancel_Click(object sender, EventArgs e)
        {
            // Only requests cancellation; the running handler acts on it at its next
            // CancellationPending check.
            worker.CancelAsync();
        }

        public void UpdateStatus(string message)
        {
            // DoWork handlers call this from the worker thread. Invoke re-enters the method on the
            // UI thread and blocks the worker until the label is set. The call from LoadRates is
            // already on the UI thread.
            if (Status.InvokeRequired)
            {
                Status.Invoke(new UpdateStatusCallback(UpdateStatus), message);
                return;
            }

            Status.Text = message;
        }
    }
}
