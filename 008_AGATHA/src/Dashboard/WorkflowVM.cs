/*
 * Wraps one workflow record for display, forwards its change events as property notifications and
 * times its runs. Open, remove and rerun are callbacks supplied by the owner, while open-folder,
 * start and stop act on the workflow directly or through the workflow service. A dispatcher timer,
 * created stopped, starts when the status turns Running and refreshes the Elapsed text from a
 * stopwatch, ticking less often as the run lengthens. Disposal stops the timer and stopwatch and
 * detaches the four workflow event handlers, leaving Workflow null.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using AGATHA_Resources;
using DataAccess;
using DataAccess.Services;

namespace AGATHA.Dashboard
{
    public class WorkflowVM : DisposableVM
    {
        #region Properties

        #region Commands
        public ICommand OpenCommand { get; private set; }
        public ICommand RemoveCommand { get; private set; }
        public ICommand OpenExplorerCommand { get; private set; }
        public ICommand StartCommand { get; private set; }
        public ICommand StopCommand { get; private set; }
        public ICommand RerunCommand { get; private set; }  
        #endregion

        #region Public Accessor
        public IWorkflowInfo Workflow { get; private set; }
        public string BatchName { get { return this.Workflow.BatchName; } }
        public double Progress { get { return this.Workflow.ShownProgress; } }
        public string Message { get { return this.Workflow.Message; } }
        public string WorkflowWarning { get { return this.Workflow.WorkflowWarning; } }
        /// <summary>
        /// True exactly when a rerun callback was supplied; otherwise RerunCommand stays null.
        /// </summary>
        public bool HiddenTestFeature { get; private set; }
        public WorkflowStatus Status { get { return this.Workflow.Status; } }
        public DateTime DateCreated { get { return this.Workflow.DateCreated; } }
        public bool WorkflowOpenable { get { return !this.Workflow.WorkflowMode.WorkflowName.Equals("copynumber_ref_creation", StringComparison.OrdinalIgnoreCase); } }
        public string WorkflowMode { get { return this.Workflow.WorkflowMode?.DisplayName; } }
        public string DateCreatedString { get { return DateCreated.ToString(); } }
        public string ArrayPackage { get { return this.Workflow.ArrayTypePackageName; } }
        public int CelCount { get { return this.Workflow.CelCount; } }
        /// <summary>
        /// WorkflowOpenable tests only the mode, while CanOpen also requires the Completed status.
        /// </summary>
        public bool CanOpen { get { return Workflow.Status == WorkflowStatus.Completed && !this.Workflow.WorkflowMode.WorkflowName.Equals("copynumber_ref_creation", StringComparison.OrdinalIgnoreCase); } }
        /// <summary>
        /// False only for Rerunning, Running and Queued; any other status allows removal.
        /// </summary>
        public bool CanRemove { get { return Workflow.Status != WorkflowStatus.Rerunning && Workflow.Status != WorkflowStatus.Running && Workflow.Status != WorkflowStatus.Queued; } }
        #endregion

        #region Private Members
        private readonly IDialogService _dialogService;
        private readonly IWorkflowService _workflowService;
        /// <summary>
        /// Replaced by a fresh stopwatch each time the workflow enters Running.
        /// </summary>
        private Stopwatch _stopwatch;
        private DispatcherTimer _timer;
        #endregion

        #endregion
        #region Constructor
        public WorkflowVM(IWorkflowInfo workflow,
            IDialogService dialogService,
            IWorkflowService workflowService,
            Action<WorkflowVM> onOpen,
            Action<WorkflowVM> onRemove,
            Action<WorkflowVM> onRerun)
        {
            this._dialogService = dialogService;
            this._workflowService = workflowService;
            this.Workflow = workflow;
            this.HiddenTestFeature = onRerun != null;

            this.Workflow.StatusChanged += Workflow_StatusChanged;
            this.Workflow.ProgressChanged += Workflow_ProgressChanged;
            this.Workflow.MessageChanged += Workflow_MessageChanged;
            this.Workflow.WorkflowWarningChanged += Workflow_WorkflowWarningChanged;

            this.OpenExplorerCommand = new GenericCommand(OnOpenExplorerCommand);
            this.StartCommand = new GenericCommand(OnStartCommand);
            this.StopCommand = new GenericCommand(OnStopCommand);

            this.OpenCommand = new GenericCommand<WorkflowVM>(onOpen);
            this.RemoveCommand = new GenericCommand<WorkflowVM>(onRemove);
            if (onRerun != null)
            {
                this.RerunCommand = new GenericCommand<WorkflowVM>(onRerun);
            }

            // The callback form of the DispatcherTimer constructor starts the timer, so it is
            // stopped at once. Workflow_StatusChanged starts it when a run begins.
            _timer = new DispatcherTimer(TimeSpan.FromSeconds(1), DispatcherPriority.Background, OnTimerTick, Application.Current.Dispatcher);
            _timer.Stop();
        }
        #endregion
        #region Event Handlers
        /// <summary>
        /// The text is stored on the workflow itself. The setter notifies only when the value
        /// actually changes.
        /// </summary>
        public string Elapsed
        {
            get 
            { 
                return this.Workflow.Elapsed; 
            }
            set
            {
                if (this.Workflow.Elapsed != value)
                {
                    this.Workflow.Elapsed = value;
                    base.OnPropertyChanged("Elapsed");
                }
            }
        }
        private void OnTimerTick(object sender, EventArgs e)
        {
            // Both fields are null after disposal, so a tick arriving late does nothing.
            if (_timer == null || _stopwatch == null) 
            {
                return;
            }

            TimeSpan _elapsedTime = _stopwatch.Elapsed;

            // set the timer interval dynamically, to optimize the responsiveness of the timer display
            // 1 day or more: hourly updates for the 'days hours' display
            // 1 minute or more: updates every minute
            // else, updates every second for the 'seconds' display
            TimeSpan _newInterval;
            if (_elapsedTime.TotalDays >= 1)
            { 
                _newInterval = TimeSpan.FromHours(1);
            }
            else if (_elapsedTime.TotalMinutes >= 1)
            {
                _newInterval = TimeSpan.FromMinutes(1);
            }
            else
            {
                _newInterval = TimeSpan.FromSeconds(1);
            }
            // The interval is assigned only when the tier has changed, not on every tick.
            if (_timer.Interval != _newInterval)
            {
                _timer.Interval = _newInterval;
            }

            this.Elapsed = _stopwatch == null ? null : FormatElapsedTime(_elapsedTime);            
        }
        /// <summary>
        /// Shows two units at most, with seconds only under a minute. Examples: 45 s gives "45
        /// seconds", 90 s gives "1 minute", 3700 s gives "1 hour 1 minute", and 26 h gives "1 day 2
        /// hours".
        /// </summary>
        private string FormatElapsedTime(TimeSpan elapsed)
        {
            if (elapsed.TotalDays >= 1)
            {
                string plural_day = elapsed.Days == 1 ? "day" : "days";
                string plural_hour = elapsed.Hours == 1 ? "hour" : "hours";
                return string.Join(" ", elapsed.Days, plural_day, elapsed.Hours, plural_hour);
            }
            if (elapsed.TotalHours >= 1)
            {
                string plural_hour = elapsed.Hours == 1 ? "hour" : "hours";
                string plural_minute = elapsed.Minutes == 1 ? "minute" : "minutes";
                return string.Join(" ", elapsed.Hours, plural_hour, elapsed.Minutes, plural_minute);
            }
            if (elapsed.TotalMinutes >= 1)
                return elapsed.Minutes == 1 ? elapsed.Minutes.ToString() + " minute" : elapsed.Minutes.ToString() + " minutes";
            else
                return elapsed.Seconds == 1 ? elapsed.Seconds.ToString() + " second" : elapsed.Seconds.ToString() + " seconds";           
        }
        private void OnOpenExplorerCommand()
        {
            if (Directory.Exists(Workflow.OutputPath))
            {
                ResourcesUtils.OpenFileOrFolderInExplorer(Workflow.OutputPath);
            }
            else
            {
                _dialogService.ShowMessage(string.Format("Cannot find the folder \"{0}\". It might have been moved or removed.", this.Workflow.OutputPath));
            }
        }
        private void OnStartCommand()
        {
            // Start only acts from Stopped or Failed; any other status is ignored.
            if (this.Workflow.Status == WorkflowStatus.Stopped || this.Workflow.Status == WorkflowStatus.Failed)
            {
                this._workflowService.StartWorkflow(this.Workflow);
            }
        }
        private void OnStopCommand()
        {
            // Stop is forwarded for any status; the service decides what it means.
            this._workflowService.StopWorkflow(this.Workflow);
        }
        /// <summary>
        /// Running clears Elapsed, restarts timing from zero and resets the tick to one second.
        /// Queued, Stopped, Failed and Completed stop both the stopwatch and the timer, keeping the
        /// last text. Any other status leaves timing as it is, and the three notifications are
        /// raised in every case.
        /// </summary>
        private void Workflow_StatusChanged(WorkflowInfo workflow)
        {
            if (workflow == null)
            {
                return;
            }

            if (this._timer != null)
            {
                switch (workflow.Status)
                {
                    case WorkflowStatus.Running:
                        this.Elapsed = null;
                        if (this._stopwatch != null)
                        {
                            this._stopwatch.Stop();
                        }

                        this._stopwatch = new Stopwatch();
                        this._stopwatch.Start();

                        _timer.Interval = TimeSpan.FromSeconds(1);
                        _timer.Start();

                        break;
                    case WorkflowStatus.Queued:
                    case WorkflowStatus.Stopped:
                    case WorkflowStatus.Failed:
                    case WorkflowStatus.Completed:
                        if (this._stopwatch != null)
                        {
                            this._stopwatch.Stop();
                        }
                        if (this._timer != null)
                        {
                            this._timer.Stop();
                        }

                        break;
                }
            }

            base.OnPropertyChanged("Status", "CanOpen", "CanRemove");
        }
        private void Workflow_ProgressChanged(WorkflowInfo workflow)
        {
            base.OnPropertyChanged("Progress");
        }
        private void Workflow_MessageChanged(WorkflowInfo workflow)
        {
            base.OnPropertyChanged("Message");
        }
        private void Workflow_WorkflowWarningChanged(WorkflowInfo workflow)
        {
            base.OnPropertyChanged("WorkflowWarning");
        }
        /// <summary>
        /// Workflow is set to null last, which is why DashboardVM.OnRemoveWorkflow saves the
        /// workflow before taking the VM out of its list.
        /// </summary>
        protected override void OnDispose()
        {
            if (this._timer != null)
            {
                this._timer.Stop();
                this._timer = null;
            }

            if (this._stopwatch != null)
            {
                this._stopwatch.Stop();
                this._stopwatch = null;
            }

            if (this.Workflow != null)
            {
                this.Workflow.StatusChanged -= Workflow_StatusChanged;
                this.Workflow.ProgressChanged -= Workflow_ProgressChanged;
                this.Workflow.MessageChanged -= Workflow_MessageChanged;
                this.Workflow.WorkflowWarningChanged -= Workflow_WorkflowWarningChanged;
                this.Workflow = null;
            }
        }
        #endregion
    }
}
