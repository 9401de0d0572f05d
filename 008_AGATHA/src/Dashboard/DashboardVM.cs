/*
 * Keeps the dashboard's list of workflow view models in step with the workflow service and handles
 * their open, remove and rerun requests. The constructor subscribes to the service's created and
 * removed events. It fills the list with the current profile's workflows and gives each WorkflowVM
 * the open, remove and optional rerun callbacks defined here. Opening chooses by workflow mode:
 * show a summary file, refuse with a message, or launch an external viewer process after access,
 * lock and content checks. Taking a VM out of Workflows disposes it through the CollectionChanged
 * handler, and OnDispose unhooks the service events and disposes whatever remains.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Collections.Specialized;
using System.Diagnostics;
using System.Globalization;
using System.Reflection;
using AGATHA_Library;
using AGATHA_Resources;
using AxiomAPTAnalysisBL;
using DataAccess;
using DataAccess.Services;

namespace AGATHA.Dashboard
{
    public class DashboardVM : TabVM
    {
        #region Properties
        #region Commands
        public System.Windows.Input.ICommand BrowseCommand { get; private set; }
        #endregion
               
        public ObservableCollection<WorkflowVM> Workflows { get; private set; }
        private readonly IConfigurationService _configurationService;
        private IWorkflowService _workflowService;
        private readonly IDialogService _dialogService;
        private readonly ILibraryService _libraryService;
        /// <summary>
        /// Null unless the constructor's hiddenTestFeature flag is set. Every WorkflowVM built here
        /// receives this value, and a null one leaves that VM without a RerunCommand.
        /// </summary>
        private Action<WorkflowVM> _rerunAction;
        #endregion
        #region Event
        /// <summary>
        /// Raised after a service-created workflow has been added, carrying the last item of
        /// Workflows, which is the VM just added.
        /// </summary>
        public event EventHandler<DatabindableEventArgs> WorkflowCreatedEvent;
        #endregion
        #region Constructor
        public DashboardVM(IConfigurationService configurationService, 
            IWorkflowService workflowService, 
            IDialogService dialogService,
            ILibraryService libraryService,
            bool hiddenTestFeature)
            :base("Dashboard")
        {            
            _configurationService = configurationService;
            _dialogService = dialogService;
            _workflowService = workflowService;
            _libraryService = libraryService;
            // These handlers stay attached until OnDispose detaches them and drops the service
            // reference.
            _workflowService.WorkflowCreated += OnWorkflowCreated;
            _workflowService.WorkflowRemoved += OnWorkflowRemoved;
            

            Workflows = new ObservableCollection<WorkflowVM>();
            // Hooked before Load fills the list, so every later removal of a VM disposes it.
            Workflows.CollectionChanged += Workflows_CollectionChanged;

            if (hiddenTestFeature)
            {
                // Must be assigned before Load, because each VM built there captures the rerun
                // callback as it is at that moment.
                _rerunAction = OnRerunWorkflow;
            }

            Load();

            BrowseCommand = new GenericCommand(OnBrowse);
        }
        #endregion

        #region Event Handlers
        private void OnWorkflowRemoved(IWorkflowInfo workflow)
        {
            // Matched by WorkflowGuid rather than by reference; if no VM carries that GUID,
            // nothing happens.
            WorkflowVM _workflowVM = Workflows.FirstOrDefault(w => w.Workflow.WorkflowGuid == workflow.WorkflowGuid);
            if (_workflowVM != null)
            {
                Workflows.Remove(_workflowVM);
            }
        }
        #endregion
        #region Public
        public void RemoveWorkflows(List<WorkflowVM> workflows)
        {
            // The non-removable set is taken once, before any removal, so the message lists
            // exactly the items skipped by the loop below.
            List<WorkflowVM> _notRemovables = workflows.Where(w => w.CanRemove == false).ToList();

            // Enumerates the caller's list, not Workflows, so the removals from Workflows inside
            // OnRemoveWorkflow do not disturb this loop. Example: three selected with one Running
            // removes two and names one in the message.
            foreach (WorkflowVM item in workflows.Where(w => w.CanRemove == true))
            {
                OnRemoveWorkflow(item);
            }

            if (_notRemovables.Count > 0)
            {
                _dialogService.ShowMessage(string.Format("The following workflow(s) cannot be removed because they are currently active:{0}{1}.",
                    Environment.NewLine, string.Join(Environment.NewLine, _notRemovables.Select(w => w.BatchName))));
            }
        }
        public void OpenWorkflows(List<WorkflowVM> workflows)
        {
            // Each item is opened in turn; a null item is skipped by OnOpenWorkflow.
            foreach (WorkflowVM item in workflows)
            {
                OnOpenWorkflow(item);
            }
        }
        #endregion

        #region Commands
        
        private void OnOpenWorkflow(WorkflowVM workflow)
        {
            if (workflow == null) { return; }

            // Legacy-mode results are shown by opening the summary text file in the workflow's
            // output folder, not through the viewer.
            if (workflow.Workflow.WorkflowMode.IsLegacyEqual(WorkflowType.Legacy))
            {
                string _summaryFile = Path.Combine(workflow.Workflow.OutputPath, "AxiomGT1.summary.txt");

                if (File.Exists(_summaryFile))
                {
                    ResourcesUtils.OpenFileOrFolderInExplorer(_summaryFile);
                }
                else
                {
                    _dialogService.ShowMessage(string.Format("Cannot find the file \"{0}\". It may have been renamed or removed.", _summaryFile));
                }
            }
            else if (workflow.Workflow.WorkflowMode.WorkflowName.Equals("copynumber_ref_creation", StringComparison.OrdinalIgnoreCase))
            {
                _dialogService.ShowMessage("Result " + workflow.BatchName + " cannot be opened in Viewer because it is a " +
                    workflow.Workflow.WorkflowMode.DisplayName + " workflow type.");
            }
            else
            {
                // All other modes pass the suitcase file path to OpenResult, which accepts either
                // a file or a folder.
                OpenResult(workflow.Workflow.SuitcaseFilePath);
            }
        }
        /// <summary>
        /// Rechecks CanRemove because this method is also each VM's RemoveCommand callback. The
        /// Workflow reference is saved before Remove because removal disposes the VM, and its
        /// OnDispose sets Workflow to null.
        /// </summary>
        private void OnRemoveWorkflow(WorkflowVM workflow)
        {
            if (workflow == null) { return; }

            //  Can remove
            if (workflow.CanRemove)
            {
                IWorkflowInfo _workflow = workflow.Workflow;
                Workflows.Remove(workflow);

                _workflowService.RemoveWorkflow(_workflow);
            }
        }
        /// <summary>
        /// Builds a new workflow with the source workflow's settings under a timestamped name and
        /// output path, saves it and starts it. The stamp uses yyyyMMddTHHmm in local time.
        /// </summary>
        private void OnRerunWorkflow(WorkflowVM workflow)
        {
            if (workflow == null) { return; }

            string _format = "yyyyMMddTHHmm";
            DateTime _now = DateTime.Now;
            string _currentDateTime = _now.ToString(_format);

            string _currentBatchName = workflow.BatchName;
            string _currentOutputPath = workflow.Workflow.OutputPath;

            // If the batch name ends in a hyphen followed by a valid stamp, that suffix is
            // stripped, so repeated reruns replace the stamp instead of stacking stamps. A name
            // with no such suffix keeps its full text and simply gets "-" plus the new stamp.
            int _hyphenIndex = _currentBatchName.LastIndexOf('-');
            if (_hyphenIndex != -1
               && DateTime.TryParseExact(_currentBatchName.Substring(_hyphenIndex + 1), _format, new CultureInfo("en-US"), DateTimeStyles.None, out _))
            {
                _currentBatchName = workflow.BatchName.Substring(0, _hyphenIndex);

                // The output path is cut at its own last hyphen, independently of where the batch
                // name was cut, and only when the batch name carried a stamp.
                _hyphenIndex = workflow.Workflow.OutputPath.LastIndexOf('-');
                if (_hyphenIndex != -1)
                {
                    _currentOutputPath = workflow.Workflow.OutputPath.Substring(0, _hyphenIndex);
                }
            }

            // Temp files receive the sample attributes and pair data. An empty one is deleted and
            // passed on as null. The ARR zip is kept as a zip (not extracted), as CreateWorkflow
            // takes it.
            string _rerunAttribFile = (Path.GetTempFileName());
            string _rerunPairFile = (Path.GetTempFileName());
            workflow.Workflow.SampleAttributesFileSaveTo(_rerunAttribFile, _rerunPairFile, false);
            DeleteAndNullZeroByteFile(ref _rerunAttribFile);
            DeleteAndNullZeroByteFile(ref _rerunPairFile);

            string _newBatchName = _currentBatchName + "-" + _currentDateTime;
            string _newOutputPath = _currentOutputPath + "-" + _currentDateTime;


            // The name, output path, both GUIDs and the temp files are new. Array and library path
            // are looked up again by package name, and the source directory is passed as null.
            // Every other setting is copied from the source workflow.
            IWorkflowInfo _workflow = _workflowService.CreateWorkflow(Guid.NewGuid(),               // Workflow GUID
                                                                      _newBatchName,                // Batch Name
                                                                      _libraryService.GetArrayByPackage(workflow.Workflow.ArrayTypePackageName), // Array
                                                                      workflow.Workflow.WorkflowMode, // Workflow name
                                                                      null,                         // Source directory
                                                                      _newOutputPath,               // Destination directory
                                                                      workflow.Workflow.GetCelFileList(), //cel_file.txt 
                                                                      workflow.Workflow.GetAnalysisConfig(),  // analysis_config.txt
                                                                      workflow.Workflow.GetThresholdConfig(), // thresholds_config.txt
                                                                      _libraryService.GetPathByPackage(workflow.Workflow.ArrayTypePackageName),
                                                                      workflow.Workflow.IsSuitCase,           // Suitcase workflow
                                                                      workflow.Workflow.InputSuitcaseFilePath, // Suitcase RSPROJ
                                                                      _rerunAttribFile, //sample_attributes.txt
                                                                      _rerunPairFile,   //pair.txt
                                                                      Guid.NewGuid(),               // Suitcase workflow GUID
                                                                      workflow.Workflow.SourceBatch,
                                                                      workflow.Workflow.ReferenceName); // Reference name
            // The new workflow is saved before it is started. It is not added to Workflows here.
            _workflow.Save();
            _workflowService.StartWorkflow(_workflow);
        }
        /// <summary>
        /// Takes the path by ref so that the caller's variable becomes null when the file is empty.
        /// A non-empty file is left in place and its path is kept.
        /// </summary>
        static void DeleteAndNullZeroByteFile(ref string filename)
        {
            FileInfo _fileinfo = new FileInfo(filename);
            if (_fileinfo.Length == 0)
            {
                File.Delete(filename);
                filename = null;
            }
        }
        private void OnBrowse()
        {
            string _foldername;
            // The dialog starts in the last browsed folder, or in the analysis output folder when
            // that setting is blank.
            string _browseOpenPath = _configurationService.GetCurrentProfileSetting
                ("folders.analysis.browse", null);
            if (string.IsNullOrWhiteSpace(_browseOpenPath))
            {
                _browseOpenPath = _configurationService.GetCurrentProfileSetting
                    ("folders.analysis.output", null);
            }

            if (_dialogService.ShowSelectFolderDialog(title: "Select Existing Analysis Result Folder",
                                                      directoryPath: out _foldername,
                                                      initialDirectory: _browseOpenPath))
            {
                // The settings below are written whenever a folder was chosen, even if OpenResult
                // refused to open it.
                OpenResult(_foldername);
                _configurationService.SetCurrentProfileSetting("folders.last.result.directory",
                    Path.GetDirectoryName(_foldername), null);
                _configurationService.SetCurrentProfileSetting("folders.analysis.browse",
                    _foldername, null);
            }
        }
        private void OpenResult(string batchFolderPath)
        {
            string _txtMessage;

            try
            {
                // Used only as an existence probe. A missing file gets its own message, while any
                // other failure, such as a missing directory or denied access, shows the exception
                // text.
                File.GetAttributes(batchFolderPath);
            }
            catch (FileNotFoundException)
            {
                _dialogService.ShowMessage(string.Format("Batch folder \"{0}\" not found.", batchFolderPath));
                return;
            }
            catch (Exception _ex)
            {
                _dialogService.ShowMessage(string.Format("Unable to access the Batch.\n\n{0}", _ex.Message), "Batch folder");
                return;
            }

            string fullpath = Assembly.GetExecutingAssembly().Location;
            // The viewer executable is expected in the same folder as the running assembly.
            string viewer = Path.Combine(Path.GetDirectoryName(fullpath), "AxiomAnalysisSuiteViewer.exe");

            // For a file path every check in this block is skipped, including the viewer existence
            // check, and the viewer is launched directly.
            if ((File.GetAttributes(batchFolderPath)).HasFlag(FileAttributes.Directory))
            {
                DirectoryInfo _batch = new DirectoryInfo(batchFolderPath);
                if (!_batch.Exists)
                {
                    _dialogService.ShowMessage(string.Format("Axiom Analysis Suite Batch folder \"{0}\" does not exist.", batchFolderPath));
                    return;
                }

                // The folder must pass both the access check and the write check; the write
                // check's message text is not used.
                if ((GlobalConfiguration.CanAccessFolder(batchFolderPath) == false) ||
                    (GlobalConfiguration.CheckFolderWrite(batchFolderPath, out _txtMessage) == false))
                {
                    _dialogService.ShowMessage(string.Format("Axiom Analysis Suite Batch folder \"{0}\" is not accessible.", batchFolderPath));
                    return;
                }

                IntPtr _processWindowHandle = IntPtr.Zero;
                if (GlobalConfiguration.IsMyLock(batchFolderPath))
                {
                    _dialogService.ShowMessage(string.Format("The Batch folder \"{0}\" is currently in use (locked). Make sure its associated analysis is not currently running or queued for reanalysis.", batchFolderPath), "Batch In Use");
                    return;
                }

                try
                {
                    // A detected lock is reported either way and nothing is opened. A zero window
                    // handle is reported as a remote user; otherwise the user may bring the
                    // locking window to the front. Any exception from the check is shown and
                    // aborts the open.
                    if (FileLockInfo.Win32Processes.IsFileLocked(batchFolderPath, ref _processWindowHandle))
                    {
                        if (_processWindowHandle == IntPtr.Zero)
                        {
                            _dialogService.ShowMessage("Batch is currently in use by a remote application.", "Batch In Use");
                            return;
                        }
                        else
                        {
                            if (_dialogService.ShowMessage("Batch is currently in use by another application.\n\nWould you like to display the application?", "Batch In Use", DialogButtons.YesNo) == true)
                            {
                                GlobalConfiguration.BringToFront(_processWindowHandle);
                            }
                            return;
                        }
                    }
                }
                catch (Exception _ex)
                {
                    _dialogService.ShowMessage(_ex.Message);
                    return;
                }

                if (!File.Exists(viewer))
                {
                    _dialogService.ShowMessage(string.Format("Cannot find {0}.", Path.GetFileName(viewer)));
                    return;
                }

                // ValidateFolder returns the names of missing files. They are joined with ", " and
                // the trailing separator is trimmed, so ["a", "b"] becomes "a, b".
                List<string> missingFiles = AxiomAPTAnalysisBL.AbstractAnalysisWorkflow.ValidateFolder(batchFolderPath);
                _txtMessage = string.Empty;
                if (missingFiles.Count > 0)
                {
                    _txtMessage = string.Empty;

                    foreach (string s in missingFiles)
                    {
                        _txtMessage += s + ", ";
                    }

                    _txtMessage = _txtMessage.TrimEnd(',', ' ');
                    _dialogService.ShowMessage(string.Format("Please make sure it is a valid Axiom Analysis Suite Batch folder. Missing file(s) are: \"{0}\".", _txtMessage));
                    return;
                }
            }

            // The path and the current profile are each wrapped in double quotes so that spaces
            // survive. The process is started and not waited on.
            Process process = new Process
            {
                StartInfo = {
                    FileName = viewer,
                    Arguments = string.Format("\"{0}\" \"{1}\"", batchFolderPath, this._configurationService.CurrentProfile)
                }
            };
            process.Start();
        }
        private void OnWorkflowCreated(IWorkflowInfo workflow)
        {
            // Unlike Load, no profile filter is applied here, so every workflow the service
            // reports as created is added, and the tab is marked active.
            Workflows.Add(new WorkflowVM(workflow, _dialogService, _workflowService, OnOpenWorkflow, OnRemoveWorkflow, _rerunAction));            
            IsActive = true;

            if (this.WorkflowCreatedEvent != null)
            {
                this.WorkflowCreatedEvent(this, new DatabindableEventArgs(this.Workflows.LastOrDefault()));
            }
        }
        /// <summary>
        /// Every VM removed from the collection is disposed here; Clear reports no old items, so
        /// OnDispose disposes those itself. This releases its timer and its workflow event handlers.
        /// </summary>
        private void Workflows_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Add and Reset report no old items; Remove and Replace do, and each old VM is
            // disposed.
            if (e.OldItems != null)
            {
                foreach (WorkflowVM workflow in e.OldItems)
                {
                    workflow.Dispose();
                }
            }
        }

        private void Load()
        {            
            // Only workflows whose Profile matches the current profile, ignoring case, are shown,
            // in the order the service returns them.
            IEnumerable<IWorkflowInfo> workflows = _workflowService.GetAllWorkflowInfos();
            foreach (var workflow in workflows)
            {
                if(_configurationService.CurrentProfile.Equals(workflow.Profile, StringComparison.OrdinalIgnoreCase))
                    Workflows.Add(new WorkflowVM(workflow, _dialogService, _workflowService, OnOpenWorkflow, OnRemoveWorkflow, _rerunAction));
            }
        }

        /// <summary>
        /// Adds VMs only for workflows not yet listed and never removes any. Presence is tested by
        /// BatchName rather than GUID, so a workflow sharing a listed VM's batch name is not added.
        /// </summary>
        public void ReloadWorkflows()
        {
            IEnumerable<IWorkflowInfo> myworkflows = _workflowService.GetAllWorkflowInfos();
            foreach (var workflow in myworkflows)
            {
                if (_configurationService.CurrentProfile.Equals(workflow.Profile, StringComparison.OrdinalIgnoreCase))
                {
                    WorkflowVM w = Workflows.FirstOrDefault(wf => wf.BatchName == workflow.BatchName);
                    if (w == null)
                        Workflows.Add(new WorkflowVM(workflow, _dialogService, _workflowService, OnOpenWorkflow, OnRemoveWorkflow, _rerunAction));
                }
            }
        }

        protected override System.Windows.FrameworkElement CreateView()
        {
            return new DashboardView();
        }
        protected override void OnDispose()
        {
            // The service is set to null after unhooking, so a second dispose skips this block.
            if (this._workflowService != null)
            {
                this._workflowService.WorkflowCreated -= OnWorkflowCreated;
                this._workflowService.WorkflowRemoved -= OnWorkflowRemoved;
                this._workflowService = null;
            }

            if (this.Workflows != null)
            {
                // Clear raises Reset with no old items, so every remaining VM is disposed first.
                foreach (WorkflowVM workflow in this.Workflows)
                {
                    workflow.Dispose();
                }
                this.Workflows.Clear();
                // Detached only after Clear, since the handler would do nothing during Reset
                // anyway.
                this.Workflows.CollectionChanged -= Workflows_CollectionChanged;
                this.Workflows = null;
            }

            base.OnDispose();
        }
        /// <summary>
        /// Blocks closing while any VM is Running, Queued or Rerunning, the same three statuses
        /// that make CanRemove false.
        /// </summary>
        public override bool CanClose(out string message)
        {
            if (this.Workflows.Any(w => w.Status == WorkflowStatus.Running || w.Status == WorkflowStatus.Queued || w.Status == WorkflowStatus.Rerunning))
            {
                message = "Application cannot be closed while there are active workflows.";
                return false;
            }

            return base.CanClose(out message);
        }
        #endregion
    }
}
