/*
 * Acts as the view model for the "New Analysis" tab. It gathers CEL sample files, an array type, a
 * workflow mode, an output folder and a batch name, then hands them to the workflow service to
 * start an analysis. Samples come from a file picker, from a text table that also carries sample
 * attributes, from ARR files, or from a setup init file written by another process; a
 * FileSystemWatcher detects that file, which loads an earlier result (the suitcase) for
 * reanalysis. The array type, workflow mode and suitcase live in ViewProperty holders that are
 * shared with the settings and threshold view models. RunAnalysis validates the setup, saves
 * profile settings, writes temporary attribute and ARR files, starts the workflow and then resets
 * all state.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Input;
using AGATHA_AnalysisSetup.Infrastructure;
using AGATHA_Library;
using AGATHA_Resources;
using AGATHA_Resources.FindDownloadedFiles;
using AGATHA_Resources.Helpers;
using DataAccess;
using DataAccess.Configuration;
using DataAccess.Constants;
using DataAccess.Interfaces;
using DataAccess.Services;
using DataAccess.TextFile;

namespace AGATHA_AnalysisSetup
{
    public class AnalysisSetupVM : TabVM
    {
        #region Fields

        /// <summary>
        /// Backing list for ArrayTypes. GetArrayTypeObj can append to this same list in place, and
        /// no change notification is raised when it does.
        /// </summary>
        private List<IArrayType> _arrayTypes;
        private readonly IDialogService _dialogService;
        private IConfigurationService _configurationService;
        private readonly ILoggingService _loggingService;
        private readonly ILibraryService _libraryService;
        private readonly IWorkflowService _workflowService;

        /// <summary>
        /// These three holders are passed by reference to AnalysisSettingsVM and
        /// ThresholdSettingsVM, so every write is visible to them. Writing .Property directly skips
        /// this class's setter logic, which the suitcase load and the post-run reset rely on.
        /// </summary>
        private readonly ViewProperty<IArrayType> _currentArrayType = new ViewProperty<IArrayType>();
        private readonly ViewProperty<WorkflowMode> _currentWorkFlowMode = new ViewProperty<WorkflowMode>();
        /// <summary>
        /// Holds the loaded suitcase, or null when no earlier result is loaded. This class owns it:
        /// the InputSuitcase setter disposes the old value before storing a new one.
        /// </summary>
        private readonly ViewProperty<IAnalysisResult> _inputSuitcase = new ViewProperty<IAnalysisResult>(null);
        private string _batchName;
        /// <summary>
        /// Becomes true once any text import has at least one column and stays true until
        /// RunAnalysis resets it. It decides whether an attribute temp file is created for the
        /// workflow.
        /// </summary>
        private bool _hasSampleAttributes;
        /// <summary>
        /// Attribute table built up over every text import in this session. Rows are added for
        /// plain CEL files in OnAddFiles and deleted when samples are removed. It is disposed and
        /// set to null when the sample list empties or after a run.
        /// </summary>
        private ITextTableReader _reader;
        /// <summary>
        /// Filled by OnInvalidRow while a text table is being initialized. It is cleared before and
        /// after each import so that a report covers a single file.
        /// </summary>
        private readonly List<RowValidationEventArgs> _tableReaderErrors = new List<RowValidationEventArgs>();
        private string _outputPath;
        public ObservableCollection<InputFile> SamplesCollection { get; private set; }
        public ICommand AddFilesCommand { get; }
        public ICommand AddFilesByTxtCommand { get; }
        public ICommand AddFilesByArrCommand { get; }
        private bool _pathBrowseShow = true;
        public ICommand RemoveFilesCommand { get; }
        public ICommand BrowseCommand { get; }
        public ICommand RunAnalysisCommand { get; }
        public ICommand AddSampleAttributeFileCommand { get; private set; }
        public AnalysisSettingsVM Settings { get; private set; }
        public ThresholdSettingsVM Thresholds { get; private set; }
        /// <summary>
        /// CEL paths whose sibling .arr file is zipped into a temp archive at run time. A path is
        /// dropped whenever its CEL is rejected or removed.
        /// </summary>
        private List<string> _sampleArrFiles = new List<string>();

        public IArrayType CurrentArrayType
        {
            get => _currentArrayType.Property;
            set
            {
                // CheckHasChanged is false on the very first assignment and after a run in which
                // the user declined to save. In those cases switching array type does not prompt
                // about unsaved settings or thresholds.
                if (CheckHasChanged && Settings.HasChanged)
                {
                    if (_dialogService.ShowMessage("Analysis settings have been modified, do you want to save? If no, your changes will be lost.", "Analysis Settings Changed", DialogButtons.YesNo, false))
                    {
                        Settings.Save(!Settings.CurrentConfiguration.IsDefault);
                    }
                }

                if (CheckHasChanged && Thresholds.HasChanged)
                {
                    if (_dialogService.ShowMessage("Thresholds have been modified, do you want to save? If no, your changes will be lost.", "Threshold Settings Changed", DialogButtons.YesNo, false))
                    {
                        Thresholds.Save(!Thresholds.CurrentThreshold.IsDefault);
                    }
                }
                // Thresholds learn whether a suitcase is loaded before the new array type is
                // published through the shared holder.
                Thresholds.IsReanalyze = IsSuitcaseLoaded;
                //clear hook to unload setup xml file
                if (value == null) _currentArrayType.Property = null;
                // The selected mode is cleared on every array type change. Any mode from the old
                // array type is dropped, and the mode list is rebuilt by DetermineWorkflowModes.
                CurrentWorkflowMode = null;
                _currentArrayType.Property = value;
                OnPropertyChanged(nameof(CurrentArrayType));

                // From now on, later array type changes check for unsaved edits.
                CheckHasChanged = true;
            }
        }

        private bool CheckHasChanged { get; set; }

        /// <summary>
        /// Rebuilds WorkflowModes in place and picks a selection. Modes come from the
        /// configuration's Workflows list. When that list is null, they come instead from the
        /// WorkflowType enum members whose WorkflowAttribute has UIShow set. The selection is tried
        /// in order: the suitcase's stored mode, the last mode saved in the profile for this
        /// package, the basic CN/LOH mode, and finally the previous selection if it is still
        /// visible.
        /// </summary>
        private void DetermineWorkflowModes(IAnalysisConfiguration configuration = null)
        {
            var config = configuration ?? Settings?.GetCurrentConfig();

            // The previous mode is captured first, because the lines below clear both the list and
            // the selection.
            var prevWorkflowMode = CurrentWorkflowMode;
            WorkflowModes.Clear();
            if (CurrentWorkflowMode != null) CurrentWorkflowMode = null;
            // With no array type, or no configuration, the list stays empty and nothing is
            // selected.
            if (_currentArrayType?.Property == null) return;
            if (config == null) return;

            // Modes built from the enum have no algorithm list and HasWorkflowKeys set to false.
            // Configuration-defined modes carry their own flags and algorithms.
            if (config.Workflows == null)
            {
                foreach (var item in Enum.GetValues(typeof(WorkflowType)).Cast<WorkflowType>())
                {
                    WorkflowAttribute att = item.GetAttribute<WorkflowAttribute>();
                    if (att.UIShow)
                    {
                        WorkflowModes.Add(new WorkflowMode
                        {
                            DisplayName = att.Description,
                            WorkflowName = item.ToString(),
                            Displayable = att.UIShow,
                            Visible = att.UIShow,
                            ShowThresholdSettings = true,
                            HasWorkflowKeys = false
                        });
                    }
                }
            }
            else
            {
                foreach (var item in config.Workflows)
                {
                    WorkflowModes.Add(new WorkflowMode
                    {
                        DisplayName = item.DisplayName,
                        WorkflowName = item.WorkflowName,
                        Displayable = item.Displayable,
                        Visible = item.Visible,
                        ShowThresholdSettings = item.ShowThresholdSettings,
                        HasWorkflowKeys = true,
                        Algorithms = item.Algorithms,
                        DiskCleanup = item.DiskCleanup
                    });
                }
            }

            // When reanalyzing, the suitcase's mode wins if a mode with the same DisplayName
            // exists. If none matches, the selection is null and the code falls through to the
            // profile lookup.
            if (InputSuitcase?.WorkflowMode != null)
            {
                CurrentWorkflowMode = WorkflowModes.FirstOrDefault(x => x.DisplayName == InputSuitcase.WorkflowMode.DisplayName);
                if (_currentWorkFlowMode.Property != null) return;
            }

            // The last mode is stored per package name. CurrentArrayType cannot be null here,
            // because it reads the same holder that was checked above.
            string lastUsedWorkflowType = _configurationService.GetCurrentProfileSetting("last.workflow.mode", CurrentArrayType.PackageName);

            //user had previously selected a workflow mode
            if (!string.IsNullOrEmpty(lastUsedWorkflowType))
            {
                // The profile string is what RunAnalysis stored with
                // CurrentWorkflowMode.ToString(), and it is turned back into a mode with
                // Deserialize. A mode that has been hidden since then is not reselected.
                var mode = WorkflowModes.FirstOrDefault(w => w.Equals(WorkflowMode.Deserialize(lastUsedWorkflowType)));
                if (mode?.Visible == false) mode = null;
                // Example: if the remembered mode is now invisible or missing, the basic CN/LOH
                // mode is chosen. If that mode is absent too, the selection becomes null.
                CurrentWorkflowMode = mode ??
                                      WorkflowModes.FirstOrDefault(
                                          w => w.IsLegacyEqual(WorkflowType.CN_and_LOH_basic));
            }
            else
            {
                // With nothing remembered in the profile, the earlier selection is kept only when
                // a visible mode with the same display name still exists. Otherwise the selection
                // stays null.
                if (prevWorkflowMode != null)
                {
                    var currentMode = WorkflowModes.FirstOrDefault(x => x.DisplayName == prevWorkflowMode.DisplayName);
                    if (currentMode != null && currentMode.Visible) CurrentWorkflowMode = currentMode;
                }
            }
        }

        public WorkflowMode CurrentWorkflowMode
        {
            get => _currentWorkFlowMode.Property;
            set
            {
                // Thresholds.Initializing is true only while the new mode is stored and announced.
                // After that, the event lets the view re-read ShowThresholdSettings.
                if (Thresholds != null) Thresholds.Initializing = true;
                _currentWorkFlowMode.Property = value;
                OnPropertyChanged(nameof(CurrentWorkflowMode));

                if (Thresholds != null) Thresholds.Initializing = false;
                ShowThresholdSettingsChanged?.Invoke(this, DatabindableEventArgs.Empty);
                // Every mode change recomputes the output path, the browse button state and the
                // batch name.
                SetOutputPath();
            }
        }

        /// <summary>
        /// Picks one of four cases by case-insensitive workflow name: reference creation, initial
        /// reference creation, best-practices reference creation, or any other mode. The output
        /// folder is read from the profile into the backing field, which skips the OutputPath
        /// setter, so the profile is not written back.
        /// </summary>
        private void SetOutputPath()
        {
            if (CurrentWorkflowMode != null && CurrentArrayType != null &&
                CurrentWorkflowMode.WorkflowName.Equals(WorkflowType.copynumber_ref_creation.ToString(),
                    StringComparison.OrdinalIgnoreCase))
            {
                // For reference creation, browsing is disabled. The UI is notified while the field
                // holds the array type's "custom" folder. The field is then replaced by the temp
                // directory with no further notification, so later reads of OutputPath (for
                // example GetFinalOutputPath) return the temp directory.
                PathBrowseShow = false;
                _outputPath = Path.Combine(CurrentArrayType.Path, "custom");
                OnPropertyChanged("OutputPath");
                _outputPath = _configurationService.TempDirectory;
                BatchName = null;
            }
            else if (CurrentWorkflowMode != null && CurrentArrayType != null &&
                     CurrentWorkflowMode.WorkflowName.Equals(WorkflowType.initial_copynumber_ref_creation.ToString(),
                         StringComparison.OrdinalIgnoreCase))
            {
                PathBrowseShow = true;
                _outputPath = _configurationService.GetCurrentProfileSetting("folders.analysis.output");
                OnPropertyChanged("OutputPath");
                var generator = new InitialCopynumberCreationBatchNameGenerator();
                // Initial reference creation gets a batch name produced from the array type by the
                // generator.
                BatchName = generator.Generate(CurrentArrayType);
            }

            else if (CurrentWorkflowMode != null && CurrentArrayType != null &&
                     CurrentWorkflowMode.WorkflowName.Equals(WorkflowType.best_practices_copynumber_ref_creation.ToString(),
                         StringComparison.OrdinalIgnoreCase))
            {
                PathBrowseShow = true;
                _outputPath = _configurationService.GetCurrentProfileSetting("folders.analysis.output");
                OnPropertyChanged("OutputPath");
                // The batch name is the array type name, then ".CNref_step1.", then today's date
                // formatted as yyyyMMdd.
                BatchName = string.Format("{0}.CNref_step1.{1:yyyyMMdd}", CurrentArrayType.ArrayTypeName, DateTime.Now);
            }
            else
            {
                PathBrowseShow = true;
                _outputPath = _configurationService.GetCurrentProfileSetting("folders.analysis.output");
                OnPropertyChanged("OutputPath");
                BatchName = null;
            }
        }

        public bool IsSuitcaseLoaded => _inputSuitcase.Property != null;

        public IAnalysisResult InputSuitcase
        {
            get => _inputSuitcase.Property;
            private set
            {
                // Assigning the same instance again is a no-op, so a suitcase still in use is
                // never disposed by a repeated set.
                if (ReferenceEquals(_inputSuitcase.Property, value)) return;
                if (_inputSuitcase.Property != null)
                {
                    _inputSuitcase.Property.Dispose();
                    _inputSuitcase.Property = null;
                }

                _inputSuitcase.Property = value;
                // Clearing the suitcase also makes the settings and thresholds drop any
                // configuration that was taken from it.
                if (_inputSuitcase.Property == null)
                {
                    Settings?.UnloadSuitcaseConfig();
                    Thresholds?.UnloadSuitcaseConfig();
                }

                // Both properties are announced, because IsSuitcaseLoaded is derived from the same
                // holder.
                OnPropertyChanged(nameof(InputSuitcase), nameof(IsSuitcaseLoaded));
            }
        }

        public List<IArrayType> ArrayTypes
        {
            get => _arrayTypes;
            private set
            {
                _arrayTypes = value;
                OnPropertyChanged(nameof(ArrayTypes));
            }
        }

        /// <summary>
        /// The constructor is the only place this is assigned, and the same instance goes to
        /// ThresholdSettingsVM. DetermineWorkflowModes clears and refills it rather than replacing
        /// it.
        /// </summary>
        public ObservableCollection<WorkflowMode> WorkflowModes { get; private set; }

        public string BatchName
        {
            get => _batchName;
            set
            {
                if (_batchName == value) return;
                _batchName = value;
                OnPropertyChanged(nameof(BatchName));
            }
        }

        /// <summary>
        /// Used for user-chosen paths: every real change is saved as the profile's output folder.
        /// SetOutputPath writes the field directly, so it does not go through this persistence.
        /// </summary>
        public string OutputPath
        {
            get => _outputPath;
            set
            {
                if (_outputPath == value) return;
                _outputPath = value;

                _configurationService.SetCurrentProfileSetting("folders.analysis.output", _outputPath);

                OnPropertyChanged(nameof(OutputPath));
            }
        }

        public event EventHandler<DatabindableEventArgs> ShowThresholdSettingsChanged;

        /// <summary>
        /// True when no mode is selected. Otherwise it is true only if the mode is not legacy-equal
        /// to standard GC correction and its own ShowThresholdSettings flag is set, because
        /// &amp;&amp; binds tighter than ||.
        /// </summary>
        public bool ShowThresholdSettings => CurrentWorkflowMode == null ||
                                             !CurrentWorkflowMode.IsLegacyEqual(WorkflowType.CN_and_LOH_standard_GC_Correction) &&
                                             CurrentWorkflowMode.ShowThresholdSettings;


        /// <summary>
        /// Raises a notification on every assignment, even when the value is unchanged.
        /// </summary>
        public bool PathBrowseShow
        {
            get => _pathBrowseShow;
            set
            {
                _pathBrowseShow = value;
                OnPropertyChanged(nameof(PathBrowseShow));
            }
        }

        /// <summary>
        /// Array type of the first sample, or null when the list is empty. Files_CollectionChanged
        /// re-announces it after each change.
        /// </summary>
        public string CollectionFirstArrayType => SamplesCollection != null && SamplesCollection.Count > 0
            ? SamplesCollection.First().ArrayType
            : null;
        #endregion Fields

        #region Ctor
        /// <summary>
        /// The order of steps matters. The init file path is read early. OutputPath is assigned
        /// before Settings exists. Settings and Thresholds are built before CheckForSetupInitFile,
        /// which uses both. The watcher starts only after that first check.
        /// </summary>
        public AnalysisSetupVM(IDialogService dialogService, IConfigurationService configurationService,
            ILoggingService loggingService, ILibraryService libraryService, IWorkflowService workflowService) : base("New Analysis")
        {
            _dialogService = dialogService;
            _configurationService = configurationService;
            _setupInitFilePath = _configurationService.AnalysisSetupInitFilePath;
            // This subscription is removed again in OnDispose.
            _configurationService.LibraryPathChanged += OnLibraryPathChanged;
            _libraryService = libraryService;
            _loggingService = loggingService;
            _workflowService = workflowService;

            AddFilesCommand = new GenericCommand(AddFiles);
            RemoveFilesCommand = new GenericCommand(OnRemoveFiles);
            BrowseCommand = new GenericCommand(OnBrowse);
            RunAnalysisCommand = new GenericCommand(RunAnalysis);
            AddFilesByTxtCommand = new GenericCommand(AddFilesByTxt);
            AddFilesByArrCommand = new GenericCommand(AddFilesByArr);

            WorkflowModes = new ObservableCollection<WorkflowMode>();

            SamplesCollection = new ObservableCollection<InputFile>();
            SamplesCollection.CollectionChanged += Files_CollectionChanged;

            var arrayTypes = libraryService.GetArrayTypes().ToList();
            ArrayTypes = arrayTypes;
            // default to settings value or the default output folder
            var config = _configurationService.GetCurrentProfileSetting("folders.analysis.output");
            // The profile folder is used only when it is set and can be created. Otherwise the
            // default folder is used, and the OutputPath setter then stores it in the profile.
            if (String.IsNullOrWhiteSpace(config) || !ResourcesUtils.TryCreateDirectory(config))
            {
                config = _configurationService.DefaultOutputPath;
            }
            OutputPath = config;

            // The callback lets a change of analysis configuration rebuild the workflow mode list.
            Settings = new AnalysisSettingsVM(_dialogService, _configurationService, _libraryService, _currentArrayType,
                _currentWorkFlowMode, _inputSuitcase, OnAnalysisSettingsConfigChanged);

            Thresholds = new ThresholdSettingsVM(_dialogService, _configurationService, _libraryService, _currentArrayType,
                _currentWorkFlowMode, _inputSuitcase, false, WorkflowModes);

            // Handles an init file that was already present before the watcher existed.
            CheckForSetupInitFile();
            
            // The watcher covers the whole directory of the init file. FileWatcherEvent filters
            // events down to that one file name.
            _fileWatcher = new FileSystemWatcher(Path.GetDirectoryName(_configurationService.AnalysisSetupInitFilePath));
            _fileWatcher.Created += FileWatcherEvent;
            _fileWatcher.Changed += FileWatcherEvent;
            _fileWatcher.EnableRaisingEvents = true;
        }

        /// <summary>
        /// For each chosen .arr file, the CEL with the same name in the same folder is added. For
        /// example, folder\s1.arr becomes folder\s1.CEL. That CEL path is also remembered so its
        /// .arr can be archived at run time.
        /// </summary>
        private void AddFilesByArr()
        {
            var lastLoadedFolder = _configurationService.GetCurrentProfileSetting("last.arr.folder");
            if (!_dialogService.ShowSelectFilesDialog("Import Samples and Attributes by ARR", new[] { "*.arr" },
                out var filePaths, ref lastLoadedFolder)) return;
            _configurationService.SetCurrentProfileSetting("last.arr.folder", lastLoadedFolder);

            var lstCelFile = new List<string>();
            foreach (var filePath in filePaths)
            {
                // Only the .arr extension is accepted, case-insensitively. Any other selection is
                // ignored.
                if (Path.GetExtension(filePath).Equals(".arr", StringComparison.InvariantCultureIgnoreCase))
                {
                    var celFile = Path.ChangeExtension(filePath, ".CEL");
                    lstCelFile.Add(celFile);
                    if (!_sampleArrFiles.Contains(celFile)) _sampleArrFiles.Add(celFile);
                }
            }

            OnAddFiles(lstCelFile.ToArray());
        }

        /// <summary>
        /// Imports a text or CSV table whose ID column names CEL files and whose other columns are
        /// sample attributes. The table is merged into _reader, and its file paths go through
        /// OnAddFiles.
        /// </summary>
        private void AddFilesByTxt()
        {
            var lastLoadedFolder = _configurationService.GetCurrentProfileSetting("last.satxt.folder");
            string fileName;
            if (!_dialogService.ShowSelectFileDialog("Import Samples and Attributes by Txt", new[] { "*.txt;*.csv" },
                out fileName, lastLoadedFolder)) return;
            _configurationService.SetCurrentProfileSetting("last.satxt.folder", Path.GetDirectoryName(fileName));
            TextTableReader reader = null;
            try
            {
                var listFilePaths = new List<string>();
                var directory = Path.GetDirectoryName(fileName);
                reader = (TextTableReader)Bootstrapper.Resolve<ISampleFilenameWithAlternativeNameTextTableReader>();
                _tableReaderErrors.Clear();
                reader.FileName = fileName;
                reader.InvalidRowRead += OnInvalidRow;
                // Invalid rows are reported during Initialize through InvalidRowRead into
                // _tableReaderErrors.
                reader.Initialize(File.OpenRead(fileName));

                // Errors are grouped by severity and logged, and the user is warned. The import
                // still goes on with the rows that were read.
                if (_tableReaderErrors.Any())
                {
                    var sb = new StringBuilder();
                    foreach (var severityGrop in _tableReaderErrors.GroupBy(args => args.Severity))
                    {
                        sb.AppendLine($"Severity: [{severityGrop.Key}]");
                        foreach (var arg in severityGrop)
                            sb.AppendLine(
                                $"Data row #{(arg.RowIndex + 1).ToString().PadRight(4)}: '{arg.ErrorType}'");
                    }

                    _loggingService.Information($"Error while importing files: {sb}");
                    _dialogService.ShowMessage(
                        "Error while importing files, some or all files are missing. Please, review import file prior to running analysis.",
                        "Import Samples and Attributes by Txt", DialogButtons.OK, true);
                }

                _tableReaderErrors.Clear();
                // Stays true once set by an earlier import, even if this table has no columns.
                _hasSampleAttributes = _hasSampleAttributes ? true : reader.Columns.Length >= 1;
                while (reader.MoveNext())
                {
                    var filePath = reader.Current?.ID.Trim();
                    if (string.IsNullOrEmpty(filePath)) continue;
                    // ".CEL" is appended when missing, case-insensitively. For example, "s1"
                    // becomes "s1.CEL".
                    if (!filePath.EndsWith(".CEL", StringComparison.OrdinalIgnoreCase)) filePath += ".CEL";

                    // An ID that contains a directory separator is used as given. A bare name is
                    // resolved against the table's folder, and the row ID is rewritten to match.
                    // That keeps later DeleteRow calls and attribute matching working with full
                    // file paths.
                    if (filePath.Contains(Path.DirectorySeparatorChar) || filePath.Contains(Path.AltDirectorySeparatorChar))
                    {
                        listFilePaths.Add(filePath);
                    }
                    else
                    {
                        var filepath2 = Path.Combine(directory, filePath);
                        listFilePaths.Add(filepath2);
                        reader.Current.ID = filepath2;
                    }
                }

                // The first import becomes the reader. Each later import is merged with it: both
                // readers are rewound, combined, and wrapped in a new sample-filename reader that
                // replaces _reader.
                if (_reader == null) _reader = reader;
                else
                {
                    var reader2 = new MergedTableReader();
                    _reader.Reset();
                    reader.Reset();
                    reader2.Initialize(new ITextTableReader[] { _reader, reader });
                    var reader3 = new SampleFilenameWithAlternativeNameTextTableReader();
                    reader3.Initialize(reader2);
                    _reader = reader3;
                }

                OnAddFiles(listFilePaths.ToArray());
            }
            catch (Exception exc)
            {
                // On any failure, the reader for this import is disposed, the error is logged and
                // its message is shown.
                reader?.Dispose();
                _loggingService.Error(exc);
                _dialogService.ShowMessage(exc.Message, "Import CEL Files by Txt");
            }
            finally
            {
                // The handler is unhooked whether the import succeeded or failed.
                if (reader != null) reader.InvalidRowRead -= OnInvalidRow;
            }
        }

        /// <summary>
        /// Collects invalid-row reports during text table initialization. Null arguments are
        /// ignored.
        /// </summary>
        public void OnInvalidRow(RowValidationEventArgs arg)
        {
            if (arg == null) return;
            _tableReaderErrors.Add(arg);
        }

        #endregion Ctor

        #region Private Methods

        /// <summary>
        /// Emptying the sample list unloads the suitcase, which disposes it and drops its settings.
        /// </summary>
        private void Files_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (SamplesCollection.Count == 0) InputSuitcase = null;
            OnPropertyChanged(nameof(CollectionFirstArrayType));
        }
        #endregion Private Methods

        #region Check for Setup File
        private FileSystemWatcher _fileWatcher;
        private readonly string _setupInitFilePath;
        /// <summary>
        /// Guards against re-entry, for example when Created and Changed both fire for a single
        /// write of the init file.
        /// </summary>
        private bool _processingInitFile;

        /// <summary>
        /// Runs on a watcher thread. Only the init file's name is accepted, compared
        /// case-insensitively, and the check is queued onto the UI dispatcher without waiting for
        /// it.
        /// </summary>
        private void FileWatcherEvent(object sender, FileSystemEventArgs e)
        {
            if (e.Name == null || !e.Name.Equals(Path.GetFileName(_setupInitFilePath), StringComparison.OrdinalIgnoreCase)) return;
            Application.Current.Dispatcher.BeginInvoke((Action)CheckForSetupInitFile);
        }

        /// <summary>
        /// Opens the init file with no sharing, copies its headers, and brings the main window
        /// forward. Each row ID is then stored in lower case.
        /// </summary>
        private SetupInitFile ReadSetupInitFile()
        {
            var result = new SetupInitFile();
            using (var reader = Bootstrapper.Resolve<ICelFilesTextTableReader>())
            {
                reader.Initialize(File.Open(_setupInitFilePath, FileMode.Open, FileAccess.Read, FileShare.None));
                foreach (var hd in ((TextTableReader)reader).Headers)
                {
                    result.AddHeader(hd);
                }
                //since we're here, go ahead and bring main window to front
                if (!Application.Current.MainWindow.IsVisible) Application.Current.MainWindow.Show();
                if (Application.Current.MainWindow.WindowState == WindowState.Minimized) Application.Current.MainWindow.WindowState = WindowState.Normal;
                Application.Current.MainWindow.Activate();
                // Setting Topmost on and then off raises the window above others without leaving
                // it pinned.
                Application.Current.MainWindow.Topmost = true;
                Application.Current.MainWindow.Topmost = false;
                Application.Current.MainWindow.Focus();

                while (reader.MoveNext())
                {
                    // Lower case here lets PopulateSetupFromSuitcase match file names without
                    // regard to case.
                    result.filenames.Add(reader.Current.ID.ToLower());
                }
            }

            return result;
        }

        /// <summary>
        /// Skips the work when the file is missing, locked, or already being processed. The file is
        /// read under a named mutex. Processing needs a resultFilePath header naming an existing
        /// directory and at least one file name. The finally block deletes the file on success,
        /// early return or error.
        /// </summary>
        private void CheckForSetupInitFile()
        {
            if (!File.Exists(_setupInitFilePath) || Utils.IsFileLocked(_setupInitFilePath) || _processingInitFile) return;
            try
            {
                _processingInitFile = true;
                SetupInitFile setupInitFile = null;
                // Reanalysis mode is cleared before reading, so an aborted load does not leave it
                // set.
                Thresholds.IsReanalyze = false;

                Utils.MutexLock(() =>
                {
                    setupInitFile = ReadSetupInitFile();
                }, "AGATHA_SETUP_INIT_FILE_MUTEX", 3);

                if (string.IsNullOrWhiteSpace(setupInitFile.HeaderValue("resultFilePath")) ||
                    !Directory.Exists(setupInitFile.HeaderValue("resultFilePath")) ||
                    setupInitFile.filenames == null || setupInitFile.filenames.Count == 0)
                {
                    // Returning here still runs the finally block, so an unusable init file is
                    // deleted.
                    return;
                }

                IsActive = true;
                Application.Current.MainWindow.Activate();
                // If samples are already loaded, the user can cancel. The current setup then
                // stays, and the init file is still deleted.
                if (SamplesCollection.Count > 0 && !_dialogService.ShowMessage(
                        "The current CEL files and configurations will be cleared in order to reanalyze the selected files.",
                        "Reanalyze", DialogButtons.OKCancel))
                    return;

                PopulateSetupFromSuitcase(setupInitFile);
            }
            catch (Exception ex)
            {
                // On failure the message is logged and shown, and the setup is reset: samples
                // cleared, suitcase unloaded, settings and thresholds reloaded, default output
                // folder and no batch name.
                var message = "An error occurred while loading Batch: " + ex.Message;
                _loggingService.Information(message);
                _dialogService.ShowMessage(message);

                ResourcesUtils.ClearObservableCollection(SamplesCollection);
                InputSuitcase = null;
                Settings.Reload();
                Thresholds.Reload(true);

                OutputPath = _configurationService.DefaultOutputPath;
                BatchName = null;
            }
            finally
            {
                // Deleting the file keeps a single request from being handled twice. The guard
                // flag is cleared last.
                Utils.TryDeleteFile(_setupInitFilePath);
                _processingInitFile = false;
            }
        }

        /// <summary>
        /// Three lookup modes. By package: first match on PackageName. With
        /// pickFromMultiplePackages: last match on ArrayTypeName. Otherwise: a name match only when
        /// it is unique. In the first two modes, a miss asks the library service and appends the
        /// result to ArrayTypes, or throws if nothing is found.
        /// </summary>
        private IArrayType GetArrayTypeObj(string arrayType, bool isPackageName,
            bool pickFromMultiplePackages = false)
        {
            var arrayTypeObj = isPackageName
                ? ArrayTypes.FirstOrDefault(c => c.PackageName.Equals(arrayType, StringComparison.OrdinalIgnoreCase))
                : pickFromMultiplePackages
                    ? ArrayTypes.LastOrDefault(c => c.ArrayTypeName.Equals(arrayType, StringComparison.OrdinalIgnoreCase))
                    : ArrayTypes.Count(c => c.ArrayTypeName.Equals(arrayType, StringComparison.OrdinalIgnoreCase)) > 1
                        ? null
                        : ArrayTypes.LastOrDefault(c =>
                            c.ArrayTypeName.Equals(arrayType, StringComparison.OrdinalIgnoreCase));

            if (arrayTypeObj == null && (isPackageName || pickFromMultiplePackages))
            {
                if (isPackageName) arrayTypeObj = _libraryService.GetArrayByPackage(arrayType);
                else arrayTypeObj = _libraryService.GetArrayByArrayName(arrayType);

                if (arrayTypeObj != null)
                {
                    // The shared list is changed on the UI thread, synchronously through the
                    // dispatcher when called from another thread.
                    if (Application.Current.Dispatcher.CheckAccess()) ArrayTypes.Add(arrayTypeObj);
                    else Application.Current.Dispatcher.Invoke(() => ArrayTypes.Add(arrayTypeObj));
                }
                else
                {
                    throw new Exception("The array type " + arrayType +
                                        " cannot be found in current library folder.");
                }
            }

            // In plain name mode, zero matches throw. Two or more matches return null without an
            // error; for example, two packages that share one array type name leave the caller
            // with null.
            if (arrayTypeObj == null && !isPackageName && !pickFromMultiplePackages &&
                ArrayTypes.Count(c => c.ArrayTypeName.Equals(arrayType, StringComparison.OrdinalIgnoreCase)) == 0)
            {
                throw new Exception("The array type " + arrayType +
                                    " cannot be found in current library folder.");
            }

            return arrayTypeObj;
        }

        /// <summary>
        /// Loads a suitcase for reanalysis. Steps run in order: clear the samples, open the
        /// suitcase, apply any header overrides, validate, set the array type and output folder,
        /// then add only the samples listed in the init file with their CEL paths resolved. Any
        /// exception goes back to CheckForSetupInitFile, which resets the setup.
        /// </summary>
        private void PopulateSetupFromSuitcase(SetupInitFile setupInitFile)
        {
            ResourcesUtils.ClearObservableCollection(SamplesCollection);
            _currentArrayType.Property = null; //do not want event triggered as we don't want Threshold and Analysis to refresh

            // Opening through the setter disposes any earlier suitcase.
            InputSuitcase = AnalysisResult.Open(setupInitFile.HeaderValue("resultFilePath"), _dialogService, false);

            // The optional configuration and mode headers override what the suitcase stores. They
            // are applied before the array type is set below.
            if (setupInitFile.HasHeader("analysis_configuration"))
                InputSuitcase.OverrideAnalysisConfiguration(setupInitFile.HeaderValue("analysis_configuration"));
            if (setupInitFile.HasHeader("workflow_mode"))
                InputSuitcase.WorkflowMode = WorkflowMode.Deserialize(setupInitFile.HeaderValue("workflow_mode"));

            InputSuitcase.DialogService = _dialogService;
            Thresholds.IsReanalyze = true; //need to be able to unload thresholds in non-reanalysis

            // When a text sample info part exists, it must have a cel_filepath column, or the load
            // fails. The reader is used only for that check.
            if (InputSuitcase.PartExists(@"AxiomAnalysisSuiteData\sample_info.txt"))
            {
                using (var reader = new StreamReader(Path.Combine(InputSuitcase.DirectoryPath,
                    @"AxiomAnalysisSuiteData\sample_info.txt")))
                using (var sampleReader = Bootstrapper.Resolve<ISampleFilenameTextTableReader>())
                {
                    sampleReader.Initialize(reader.BaseStream);
                    if (!sampleReader.Columns.Any(c => c.Name.Equals("cel_filepath", StringComparison.OrdinalIgnoreCase)))
                    {
                        throw new Exception("The cel file(s) location cannot be determined.");
                    }
                }
            }
            // The suitcase's package must exist in the current library.
            if (_libraryService.GetArrayByPackage(InputSuitcase.ArrayTypePackageName) == null)
            {
                throw new Exception("The array type " + InputSuitcase.ArrayTypePackageName +
                                    " cannot be found in current library folder.");
            }

            var suitcaseDirectory = Path.GetDirectoryName(InputSuitcase.FilePath);

            // IsReanalysis is true only while the setup is being populated; it is reset at the end
            // of this method.
            Settings.IsReanalysis = true;
            Settings.InputSuitcaseSource(setupInitFile.HeaderValue("source"));
            Thresholds.InputSuitcaseSource(setupInitFile.HeaderValue("source"));
            // Lookup by package name, which may add the package to ArrayTypes.
            CurrentArrayType = GetArrayTypeObj(InputSuitcase.ArrayTypePackageName, true);
            // Reference creation modes recompute their batch name here. The output folder is then
            // replaced by the suitcase's folder through the setter, which also stores it in the
            // profile.
            if ((_currentWorkFlowMode.Property?.WorkflowName == WorkflowType.initial_copynumber_ref_creation.ToString()) || (_currentWorkFlowMode.Property?.WorkflowName == WorkflowType.best_practices_copynumber_ref_creation.ToString()))
            {
                SetOutputPath();
            }
            OutputPath = suitcaseDirectory;
            var sampleInfos = ReadSampleInfos();
            // CEL files are looked for relative to the directory that contains the result folder.
            // If they cannot be located, the load fails.
            var rootDirectory = Directory.GetParent(setupInitFile.HeaderValue("resultFilePath")).FullName;
            var celFinder = new DownloadedFileLocator(sampleInfos, null);
            if (!celFinder.CheckFilesLocation(_dialogService, rootDirectory))
            {
                throw new Exception("Unable to locate CEL files");
            }

            foreach (var sample in sampleInfos)
            {
                // Only samples named in the init file are added, matched by lower-case file name.
                // Each path is corrected by the locator and tagged with the suitcase's array type
                // name.
                if (!setupInitFile.filenames.Contains(sample.FileName.ToLower())) continue;
                var inputFile = new InputFile(celFinder.FixCELFilePath(sample.FilePath), InputSuitcase.ArrayTypeName);
                SamplesCollection.Add(inputFile);
            }

            Settings.IsReanalysis = false;
        }

        /// <summary>
        /// Reads sample info from the binary part when it exists, and from the text part otherwise.
        /// </summary>
        private IEnumerable<SampleInfo> ReadSampleInfos()
        {
            var isBinary = InputSuitcase.PartExists(@"AxiomAnalysisSuiteData\sample_info.bin");
            using (var reader = new StreamReader(Path.Combine(InputSuitcase.DirectoryPath, isBinary ? @"AxiomAnalysisSuiteData\sample_info.bin" : @"AxiomAnalysisSuiteData\sample_info.txt")))
            {
                return SampleInfo.ReadFrom(reader.BaseStream, isBinary);
            }
        }

        #endregion Check for Setup File

        #region Event Handlers
        /// <summary>
        /// Callback passed to AnalysisSettingsVM: each configuration change rebuilds the workflow
        /// modes from that configuration.
        /// </summary>
        public void OnAnalysisSettingsConfigChanged(IAnalysisConfiguration config)
        {
            DetermineWorkflowModes(config);
        }

        /// <summary>
        /// A new library folder invalidates everything. Samples are cleared (which unloads any
        /// suitcase), the array type is cleared, the list is reloaded, and settings, thresholds and
        /// the output path are refreshed.
        /// </summary>
        private void OnLibraryPathChanged()
        {
            ResourcesUtils.ClearObservableCollection(SamplesCollection);
            CurrentArrayType = null;
            ArrayTypes = _libraryService.GetArrayTypes().ToList();

            Settings.Reload();
            Thresholds.Reload(true);
            SetOutputPath();
        }
        #endregion Event Handlers

        #region Run Analysis

        /// <summary>
        /// Returns false with a message when the setup cannot run. The setup checks (mode, samples,
        /// array type, output path) run first, then the batch name and threshold checks. Any
        /// message from those stops the method before Settings.Verify and Thresholds.Verify.
        /// </summary>
        private bool RunAnalysisCheck(out String error)
        {
            var batchName = GetBatchName();
            error = null;

            if (CurrentWorkflowMode == null) error = "Please select the workflow mode.";
            else if (SamplesCollection.Count <= 0) error = "Please import CEL files for analysis.";
            else if (CurrentArrayType == null) error = "Please select the array type.";
            else if (string.IsNullOrWhiteSpace(OutputPath)) error = "Please specify the output folder.";
            else if (!ResourcesUtils.IsEnglish(OutputPath))
                error = "The Output Folder cannot contain non-US English characters.";
            else if (OutputPath.IndexOfAny(Path.GetInvalidPathChars().ToArray()) > -1)
                error = "Invalid character(s) in path.\n" + OutputPath;
            else if (OutputPath.IndexOfAny(new char[1] { ',' }) > -1)
                error = "A comma must not be in the path.\n" + OutputPath;
            
            char illegalChar;

            if (string.IsNullOrWhiteSpace(batchName)) error = "Batch Name cannot be blank.";
            else if (!ResourcesUtils.IsEnglish(batchName))
                error = "The Batch Name cannot contain non-US English characters.";
            else if (!ResourcesUtils.CheckForIllegalCharacter(batchName, out illegalChar))
            {
                error = $"The character '{illegalChar}' is not allowed for Batch name.\n{batchName}.";
            }
            else if (batchName.IndexOfAny(new char[1] { ',' }) > -1)
                error = "The character ',' is not allowed for Batch name." + "\n" + batchName + ".";
            else if (batchName.StartsWith(".") || batchName.EndsWith(".") || batchName.Equals(".", StringComparison.OrdinalIgnoreCase))
                error = "The Batch name can not start with, end with, or only contain a dot character.";
            else if (Thresholds.CurrentThreshold == null && ShowThresholdSettings)
                error = "Please select a Threshold Configuration from the drop down list in the Threshold Settings Pane. " +
                        "If missing threshold settings, please use the JalbeLix Library file updater to download threshold files.";

            if (error != null) return false;

            if (!Settings.Verify(out error))
            {
                error = "Invalid Analysis Configurations:\n" + error;
                return false;
            }

            if (ShowThresholdSettings && !Thresholds.Verify(out error))
            {
                error = "Invalid Threshold Configurations:\n" + error;
                return false;
            }

            // Missing CELs also make the check fail. RunAnalysis then removes them through
            // RemoveMissingFiles.
            var missingFiles = SamplesCollection.Where(f => !File.Exists(f.FilePath)).Select(f2 => f2.FileName)
                .ToList();
            if (missingFiles.Count > 0)
            {
                error = "The following file(s) cannot be found and will be removed from the set to be analyzed:\n" +
                        String.Join("\n", missingFiles.Select(f => Path.GetFileName(f)));
            }

            return error == null;
        }

        /// <summary>
        /// Trimmed batch name, or null when BatchName is null.
        /// </summary>
        private string GetBatchName()
        {
            return BatchName?.Trim();
        }

        /// <summary>
        /// Example: OutputPath "out" with batch "B" gives out\B.suitcase here and out\B from
        /// GetFinalOutputPath.
        /// </summary>
        private string GetOutputSuitcaseFilePath()
        {
            return Path.Combine(OutputPath, GetBatchName() + ".suitcase");
        }

        private string GetFinalOutputPath()
        {
            return Path.Combine(OutputPath, GetBatchName());
        }

        /// <summary>
        /// Runs the checks and the mode-specific confirmations, refuses existing or in-use batch
        /// names, saves the profile and any unsaved settings, and writes the temp files. It then
        /// creates and starts the workflow and resets the tab. Any exception is shown as an
        /// analysis error.
        /// </summary>
        private void RunAnalysis()
        {
            try
            {
                // The paths are captured before validation. The copy is used in the reference
                // checks and is passed to CreateWorkflow.
                var filePaths = SamplesCollection.Select(f => f.FilePath).ToList();
                if (!RunAnalysisCheck(out var error))
                {
                    _dialogService.ShowMessage(error, "Run Analysis");
                    
                    //remove files that have been removed via file explorer -> avoid exception
                    RemoveMissingFiles();
                    return;
                }

                // Copy number discovery warns when the reference file has fewer male or female
                // samples than recommended. Cancelling stops the run.
                if (CurrentWorkflowMode.WorkflowName.Equals(WorkflowType.copy_number_discovery.ToString()))
                {
                    var refFilePath = Settings.GetParameter(WorkflowType.copy_number_discovery.ToString(), "reference-file").Value;
                    if (!Utils.ReferenceModelGenderCheck(refFilePath, out var genderInfo, WorkflowInfoConstants.minSampleForRefCreation_Male, WorkflowInfoConstants.minSampleForRefCreation_Female))
                    {
                        if (!_dialogService.ShowMessage($"Warning: The Reference File supplied contains below recommended number of samples (at least {genderInfo.MinMales} male and {genderInfo.MinFemales} female).\n\n" +
                                                        $"Sample number is {genderInfo.Males} male, {genderInfo.Females} female, and {genderInfo.Unknown} unknown.",
                                "Analysis Warning...", DialogButtons.OKCancel))
                            return;
                    }
                }

                var batchName = GetBatchName();
                // For reference creation, CELs with no entry in the fixed CN region calls file are
                // counted. If the user cancels, their list is opened in a text window.
                if (CurrentWorkflowMode.WorkflowName.Equals(WorkflowType.copynumber_ref_creation.ToString(), StringComparison.OrdinalIgnoreCase))
                {
                    var fixedCnRegionCallsFileParam = Settings.GetParameter("copynumber_ref_file", "fixed-cn-region-calls-file");
                    
                    if (!string.IsNullOrEmpty(fixedCnRegionCallsFileParam?.Value))
                    {
                        var missingCels = Utils.FixedCnRegionCallsFileCheck(fixedCnRegionCallsFileParam.Value, new HashSet<string>(filePaths));
                        if (missingCels?.Count > 0 && !_dialogService.ShowMessage($"Warning: {missingCels.Count} of the {filePaths.Count} CEL files have no entries in the CN Region Calls file. Do you wish to continue?", "Analysis Warning...", DialogButtons.OKCancel))
                        {
                            ResourcesUtils.OpenTextInNotepad(string.Join(Environment.NewLine, missingCels),
                                "Missing CEL Files");
                            return;
                        }
                    }
                    
                    // The new model goes to the array type's custom folder as {batch}.cn_models
                    // and must not already exist.
                    var refModelFilePath = Path.Combine(CurrentArrayType.Path, "custom", $"{batchName}.cn_models");
                    if (File.Exists(refModelFilePath))
                    {
                        _dialogService.ShowMessage($"The reference file \"{refModelFilePath}\" already exists.", "Run Analysis");
                        return;
                    }
                    // Below the minimum sample count, the user must confirm before going on.
                    if (filePaths.Count < WorkflowInfoConstants.minSamplesForRefCreation &&
                        !_dialogService.ShowMessage($"It is recommended to use at least {WorkflowInfoConstants.minSamplesForRefCreation} samples when creating a reference model file. Currently {filePaths.Count} selected.", "Run Analysis", DialogButtons.OKCancel))
                    {
                        return;
                    }
                }
                // Set only for initial reference creation, after the user confirms where the model
                // will be saved, and passed to CreateWorkflow.
                string refModelFileName = null;
                if (CurrentWorkflowMode.WorkflowName.Equals(WorkflowType.initial_copynumber_ref_creation.ToString(), StringComparison.OrdinalIgnoreCase))
                {
                    var generator = new InitialCopynumberCreationModelNameGenerator();
                    refModelFileName = generator.Generate(CurrentArrayType);
                    var message = $"Copy number reference will be saved to:\n{Path.Combine(CurrentArrayType.Path, "custom", refModelFileName)}";
                    var buttons = DialogButtons.OKCancel;
                    var proceed = _dialogService.ShowMessage(message, "Run Analysis", buttons);
                    if (!proceed) return;
                }
                if (CurrentWorkflowMode.WorkflowName.Equals(WorkflowType.best_practices_copynumber_ref_creation.ToString(), StringComparison.OrdinalIgnoreCase))
                {
                    var first = "This analysis is step 1 of a 2-step procedure to make and test the new CN Reference.\r\n\r\n" +
                                "Step 1 determines which input samples pass all QC tests.  It then uses an existing CN Reference to make fixed region copy number calls for passing samples. This information is needed for step 2.\r\n\r\n" +
                                "To start step 2 of the procedure, YOU WILL NEED TO:\r\n" +
                                "(1) open step 1 analysis results in the viewer,\r\n" +
                                "(2) review results,\r\n" +
                                "(3) click 'Create CN Reference' from Sample Table tab.";
                    var proceed = _dialogService.ShowMessage(first, "Run Analysis", DialogButtons.OKCancel);
                    if (!proceed) return;
                }

                var outputSuitcaseFilePath = GetOutputSuitcaseFilePath();
                // Reanalysis here means the loaded suitcase's path equals the batch folder about
                // to be written.
                var isReanalyze = IsSuitcaseLoaded && InputSuitcase.FilePath.Equals(GetFinalOutputPath(), StringComparison.OrdinalIgnoreCase);
                // An existing batch folder always stops the run. The message depends on whether
                // this application holds it, another process has it locked (with an offer to bring
                // that process forward), or it simply exists.
                if (Directory.Exists(GetFinalOutputPath()))
                {
                    if (GlobalConfiguration.IsMyLock(GetFinalOutputPath()))
                    {
                        _dialogService.ShowMessage("Batch is currently in use.", "Batch In Use");
                        return;
                    }

                    // IsFileLocked fills pid with the locking process, which BringToFront then
                    // uses.
                    var pid = IntPtr.Zero;
                    if (FileLockInfo.Win32Processes.IsFileLocked(GetFinalOutputPath(), ref pid))
                    {
                        if (isReanalyze &&
                            _dialogService.ShowMessage("Error. A new batch name is needed when reanalyzing an existing batch.", "Batch exists"))
                        {
                            return;
                        }

                        if (_dialogService.ShowMessage(
                            "Batch is currently in use by another application.\n\nWould you like to display the application?",
                            "Batch In Use", DialogButtons.YesNo))
                        {
                            GlobalConfiguration.BringToFront(pid);
                        }

                        return;
                    }

                    _dialogService.ShowMessage($"The Batch folder \"{GetFinalOutputPath()}\" already exists.",
                        "Run Analysis");
                    return;
                }

                // The batch name must also be unused among the workflow service's workflows,
                // compared case-insensitively.
                if (_workflowService.GetAllWorkflowInfos()
                    .Any(w => w.BatchName.Equals(batchName, StringComparison.OrdinalIgnoreCase)))
                {
                    _dialogService.ShowMessage(
                        $"Batch name {batchName} already in use by Dashboard.\n\nIf you wish to use this batch name, you will need to remove the batch from the Dashboard.",
                        "Run Analysis");
                    return;
                }

                // For genotyping and QC modes an empty ps2snp-file needs confirmation. First
                // throws if no genotyping step exists, and the outer catch shows that.
                if (CurrentWorkflowMode.WorkflowName.Equals(WorkflowType.probeset_genotyping.ToString(), StringComparison.OrdinalIgnoreCase)
                    || CurrentWorkflowMode.WorkflowName.Equals(WorkflowType.automated_qc.ToString(), StringComparison.OrdinalIgnoreCase))
                {
                    var ps2snpParam = Settings.Steps.First(s => s.StepName.Equals(WorkflowType.probeset_genotyping.ToString(), StringComparison.OrdinalIgnoreCase))
                        .Parameters.FirstOrDefault(p => p.Name.Equals("ps2snp-file"));
                    if (ps2snpParam != null && string.IsNullOrWhiteSpace(ps2snpParam.Value)
                        && !_dialogService.ShowMessage(
                            "It is recommended for " + ps2snpParam.Description.Replace(" (recommended)", String.Empty) +
                            " to be set before running analysis. Do you want to proceed without setting it?",
                            "Run Analysis", DialogButtons.YesNo))
                    {
                        return;
                    }
                }

                // Unsaved settings are either saved, or CheckHasChanged is cleared so the reset
                // below does not prompt about them again.
                if (Settings.HasChanged)
                {
                    if (_dialogService.ShowMessage("The current analysis configuration has not been saved. Do you want to save the current analysis configuration before proceeding?", "Save Analysis Configuration", DialogButtons.YesNo))
                    {
                        Settings.Save(Settings.CurrentConfiguration.IsDefault);
                    }
                    else
                    {
                        CheckHasChanged = false;
                    }
                }

                if (ShowThresholdSettings && Thresholds.HasChanged)
                {
                    if (_dialogService.ShowMessage("The current threshold configuration has not been saved. Do you want to save the current threshold configuration before proceeding?", "Save Threshold Configuration", DialogButtons.YesNo))
                    {
                        Thresholds.Save(Thresholds.CurrentThreshold.IsDefault);
                    }
                    else
                    {
                        CheckHasChanged = false;
                    }
                }

                Thresholds.SaveProfileBasedSettingsForThresholdsExpandedParameters();
                Settings.SaveStepProfileSettings();

                ExternalAnalysisConfiguration.SaveCurrentSettings(_configurationService, Settings.CurrentConfiguration, CurrentArrayType.ArrayTypeName);
                // The last configuration and mode are remembered per package, and only for new
                // analyses. The mode string is read back by DetermineWorkflowModes.
                if (!IsSuitcaseLoaded)
                {
                    //set last analysis config file, will be remembered on restart, use package name instead of array type name, as some array types will share the same parameters
                    var analysisConfigFile = Path.Combine(_configurationService.GetProfileAnalysisConfigsDir(),
                        Settings.CurrentConfiguration.ConfigPath);
                    _configurationService.SetCurrentProfileSetting("last.analysis.config.file", analysisConfigFile, CurrentArrayType.PackageName);
                    _configurationService.SetCurrentProfileSetting("last.workflow.mode", CurrentWorkflowMode.ToString(), _currentArrayType.Property.PackageName);
                }

                //set last threshold config file, will be remembered on restart
                if (!string.IsNullOrEmpty(Thresholds.GetCurrentConfig()?.ConfigPath))
                {
                     _configurationService.SetCurrentProfileSetting("last.threshold.config.file", Thresholds.GetCurrentConfig().ConfigPath, _currentArrayType.Property.PackageName);
                }

                //processing sample attributes and sample arr files
                var attributeTempFile = _hasSampleAttributes ? Path.GetTempFileName() : null;
                var arrTempFile = (_sampleArrFiles == null || _sampleArrFiles.Count == 0) ? null : Path.GetTempFileName();

                //processing sample attributes file
                if (_reader != null && !String.IsNullOrEmpty(attributeTempFile))
                {
                    using (var sw = new StreamWriter(attributeTempFile))
                    {
                        _reader.Reset();
                        TextTableWriter.Write(sw, _reader, _reader.IDColumnName);
                    }
                }

                // The attribute reader is released after it is written, whether or not a file was
                // produced.
                _reader?.Dispose();
                _reader = null;

                //processing .arr file
                if (_sampleArrFiles != null && _sampleArrFiles.Count > 0)
                {
                    // One zip entry per remembered CEL holds the bytes of its sibling .arr, named
                    // by file name only. The archive leaves the stream open, and the outer using
                    // closes it.
                    using (var fs = new FileStream(arrTempFile, FileMode.Create))
                    {
                        using (var archive = new ZipArchive(fs, ZipArchiveMode.Create, true))
                        {
                            foreach (var celFile in _sampleArrFiles)
                            {
                                var arrFile = Path.ChangeExtension(celFile, ".arr");
                                using (var entryStream = archive.CreateEntry(Path.GetFileName(arrFile)).Open())
                                {
                                    using (var binaryWriter = new BinaryWriter(entryStream))
                                    {
                                        binaryWriter.Write(File.ReadAllBytes(arrFile));
                                    }
                                }
                            }
                        }
                    }
                }

                // Thresholds are passed only when they apply. The suitcase path is passed so the
                // workflow can use the earlier result.
                var workflowInfo =
                    _workflowService.CreateWorkflow(Guid.NewGuid(), batchName, CurrentArrayType, CurrentWorkflowMode, outputSuitcaseFilePath,
                        GetFinalOutputPath(), filePaths, Settings.GetCurrentConfig(true),
                        ShowThresholdSettings ? Thresholds.GetCurrentConfig() : null,
                        _libraryService.GetPathByPackage(CurrentArrayType.PackageName), false, 
                        null, attributeTempFile, arrTempFile,
                        Guid.NewGuid(), InputSuitcase?.FilePath, refModelFileName);
                // The suitcase is disposed before the workflow starts.
                InputSuitcase = null;
                _workflowService.StartWorkflow(workflowInfo);

                //we are running two threads (a file system watcher is listening for another instance of the setup), need to make sure we aren't processing a single file twice
                ResourcesUtils.ClearObservableCollection(SamplesCollection);

                // Clears the per-batch state so the next batch starts empty.
                BatchName = null;
                _hasSampleAttributes = false;
                _sampleArrFiles?.Clear();

                //reset all settings
                Thresholds.IsReanalyze = false;
                // The holder is cleared directly first. The setter then runs with null, announces
                // the change and clears the workflow mode.
                _currentArrayType.Property = null;
                CurrentArrayType = null;
                Settings.Reload();
                Thresholds.Initializing = true;
                Thresholds.Reload(true);
                SetOutputPath();
            }
            catch (Exception ex)
            {
                // Errors are shown to the user. Any state already changed before the error stays
                // changed.
                _dialogService.ShowMessage(ex.Message, "Analysis Error");
            }
        }

        /// <summary>
        /// A chosen folder is accepted only if it is writable. The setter then stores it in the
        /// profile.
        /// </summary>
        private void OnBrowse()
        {
            string outputPath;
            if (!_dialogService.ShowSelectFolderDialog("Select Output Folder", out outputPath, OutputPath))
                return;

            string error;
            if (!ResourcesUtils.CheckWriteAccess(outputPath, out error))
            {
                _dialogService.ShowMessage(error, "Output Folder Browser");
                return;
            }

            OutputPath = outputPath;
        }

        /// <summary>
        /// Drops samples whose CEL no longer exists, along with their attribute rows and ARR
        /// entries. RemoveAt(i--) revisits the index the next item moved into. Example:
        /// [a(missing), b] removes a at 0, i goes to -1 and then 0, and b is checked.
        /// </summary>
        private void RemoveMissingFiles()
        {
            for (var i = 0; i < SamplesCollection.Count; i++)
            {
                if (!File.Exists(SamplesCollection[i].FilePath))
                {
                    _reader?.DeleteRow(SamplesCollection[i].FilePath);
                    if (_sampleArrFiles.Contains(SamplesCollection[i].FilePath))
                    {
                        _sampleArrFiles.Remove(SamplesCollection[i].FilePath);
                    }
                    SamplesCollection.RemoveAt(i--);
                }
            }

            // With no samples left, the attribute table is discarded.
            if (SamplesCollection.Count == 0) { _reader?.Dispose(); _reader = null; }
        }

        /// <summary>
        /// Same removal pattern as RemoveMissingFiles, applied to the selected samples instead of
        /// missing ones.
        /// </summary>
        private void OnRemoveFiles()
        {
            for (var i = 0; i < SamplesCollection.Count; i++)
            {
                if (SamplesCollection[i].IsSelected)
                {
                    _reader?.DeleteRow(SamplesCollection[i].FilePath);
                    if (_sampleArrFiles != null && _sampleArrFiles.Contains(SamplesCollection[i].FilePath))
                    {
                        _sampleArrFiles.Remove(SamplesCollection[i].FilePath);
                    }

                    SamplesCollection.RemoveAt(i--);
                }
            }

            if (SamplesCollection.Count == 0) { _reader?.Dispose(); _reader = null; }
        }

        /// <summary>
        /// The first delegate sorts each path into missing, duplicate, failed, different-array-type
        /// or accepted, and updates progress. The second delegate runs after it with any exception.
        /// It picks an array type if none is set, reports each problem list, adds the accepted
        /// files, and gives the attribute table rows for them.
        /// </summary>
        private void OnAddFiles(string[] filePaths)
        {
            var files = new List<InputFile>();
            var failedFiles = new List<string>();
            var duplicatedFiles = new List<string>();
            var differentArrayTypes = new List<string>();
            var missingFiles = new List<string>();
            // Duplicates are found by lower-case file name only, so the same name in two folders
            // counts as a duplicate.
            var existingFiles = new HashSet<string>(
                SamplesCollection.Select(f => f.FileName.ToLower()).ToList()
                );
            // The expected array type is the current selection when one exists, otherwise the
            // first loaded sample's type. It is empty when neither exists.
            var firstArrayType = SamplesCollection.Count > 0 ? SamplesCollection.First().ArrayType : string.Empty;
            if (CurrentArrayType != null)
            {
                firstArrayType = string.IsNullOrEmpty(CurrentArrayType.ArrayTypeName)
                    ? string.Empty
                    : CurrentArrayType.ArrayTypeName;
                // An array type with no mode selected gets its mode list built now.
                if (CurrentWorkflowMode == null) DetermineWorkflowModes(null);
            }

            _dialogService.BeginProcess(true);
            _dialogService.Progress = 0d;
            _dialogService.ShowProgress = true;
            TaskHelper.RunAsync(
                () =>
                {
                    for (var i = 0; i < filePaths.Length; i++)
                    {
                        var filePath = filePaths[i];
                        try
                        {
                            var fileName = Path.GetFileName(filePath).ToLower();
                            // Each rejected path is also removed from the ARR list, so no .arr
                            // file is archived for a CEL that was not added.
                            if (!File.Exists(filePath))
                            {
                                missingFiles.Add(Path.GetFileName(filePath));
                                if (_sampleArrFiles.Contains(filePath))
                                {
                                    _sampleArrFiles.Remove(filePath);
                                }
                            }
                            else if (existingFiles.Contains(fileName))
                            {
                                duplicatedFiles.Add(Path.GetFileName(filePath));
                                if (_sampleArrFiles.Contains(filePath))
                                {
                                    _sampleArrFiles.Remove(filePath);
                                }
                            }
                            else
                            {
                                var file = new InputFile(filePath);
                                if (string.IsNullOrWhiteSpace(file.ArrayType))
                                {
                                    failedFiles.Add(Path.GetFileName(filePath));
                                    if (_sampleArrFiles.Contains(filePath))
                                    {
                                        _sampleArrFiles.Remove(filePath);
                                    }
                                }
                                else if (!string.IsNullOrEmpty(firstArrayType) &&
                                         !firstArrayType.Equals(file.ArrayType))
                                {
                                    var array = _libraryService.GetArrayByArrayName(file.ArrayType);
                                    var arrayName = ReferenceEquals(array, null) ? file.ArrayType : array.DisplayName;
                                    differentArrayTypes.Add("[" + arrayName + "] - " + Path.GetFileName(filePath));
                                }
                                else
                                {
                                    // Accepted names join existingFiles, so repeats within one
                                    // call are caught. The first accepted file sets the expected
                                    // type when none was known.
                                    existingFiles.Add(fileName);
                                    files.Add(file);
                                    if (string.IsNullOrEmpty(firstArrayType)) firstArrayType = file.ArrayType;
                                }
                            }
                            // Example: after the 3rd of 4 files, progress is 0.75. Files that
                            // throw do not update it.
                            _dialogService.Progress = (i + 1) / Convert.ToDouble(filePaths.Length);
                        }
                        catch
                        {
                            failedFiles.Add(Path.GetFileName(filePath));
                            if (_sampleArrFiles.Contains(filePath))
                            {
                                _sampleArrFiles.Remove(filePath);
                            }
                        }
                    }

                    // Only missing files trigger this prompt. Confirming opens their list in a
                    // text window.
                    if (missingFiles.Count <= 0) return;
                    if (!_dialogService.ShowMessage(
                            $"Warning: {missingFiles.Count} file(s) cannot be found. Do you want to see list of missing files?",
                            "Warning...", DialogButtons.OKCancel) ||
                        !ResourcesUtils.OpenTextInNotepad(
                            string.Join(Environment.NewLine, missingFiles.Select(file => file)),
                            "Missing Files")) return;
                }, ex =>
                {
                    _dialogService.EndProcess(true);
                    _dialogService.Progress = 1d;
                    _dialogService.ShowProgress = false;
                    if (ex != null)
                    {
                        _dialogService.ShowException(ex);
                        return;
                    }

                    // With no array type selected, the first accepted file decides it. If the
                    // lookup throws, the message is shown and none of the accepted files are
                    // added.
                    if (files.Count > 0 && CurrentArrayType == null)
                    {
                        try
                        {
                            CurrentArrayType =
                                GetArrayTypeObj(firstArrayType,
                                    false); //this will automatically add the loaded arrays to the combobox
                        }
                        catch (Exception exc)
                        {
                            _dialogService.ShowMessage(exc.Message);
                            return;
                        }
                    }

                    if (failedFiles.Count > 0)
                    {
                        _dialogService.ShowMessage("The following file(s) cannot be added, " +
                                                     "Please review batch prior to running analysis:\n" +
                                                     string.Join(Environment.NewLine, failedFiles));
                    }

                    if (differentArrayTypes.Count > 0)
                    {
                        _dialogService.ShowMessage(
                            "The following file(s) cannot be added because of different array type:\n" +
                            string.Join(Environment.NewLine, differentArrayTypes));
                    }

                    if (duplicatedFiles.Count > 0)
                    {
                        _dialogService.ShowMessage("The following file(s) have already been added:\n" +
                                                        string.Join(Environment.NewLine, duplicatedFiles));
                    }

                    // Files are added after the messages, and the collection change refreshes
                    // CollectionFirstArrayType.
                    files.ForEach(f => SamplesCollection.Add(f));

                    //sample attributes/ file explorer functionality
                    if (_reader != null)
                    {
                        // A row of empty values, one per column, is created for each new file
                        // whose name is not already in the attribute table.
                        var dummyValues = new object[_reader.Columns.Length];
                        var knownAttrubtes = new HashSet<string>();
                        foreach (var row in _reader.Rows)
                        {
                            knownAttrubtes.Add(Path.GetFileName(row.ID));
                        }

                        files.ForEach(f =>
                        {
                            if (!knownAttrubtes.Contains(Path.GetFileName(f.FilePath)))
                            {
                                _reader.CreateRow(f.FilePath, dummyValues);
                            }
                        });
                    }

                    if (SamplesCollection.Count == 0) { _reader?.Dispose(); _reader = null; }
                });
        }

        /// <summary>
        /// Adds CEL files from a picker and remembers the folder. Cancelling or choosing nothing
        /// does nothing.
        /// </summary>
        private void AddFiles()
        {
            var lastLoadedFolder = _configurationService.GetCurrentProfileSetting("last.cel.folder");
            if (!_dialogService.ShowSelectFilesDialog("Add CEL Files", new[] { ".CEL" }, out var filePaths,
                    ref lastLoadedFolder) || filePaths == null || filePaths.Length < 1) return;
            _configurationService.SetCurrentProfileSetting("last.cel.folder", lastLoadedFolder);

            OnAddFiles(filePaths);
        }

        #endregion

        #region Overrides

        protected override FrameworkElement CreateView()
        {
            return new AnalysisSetupView();
        }

        /// <summary>
        /// The watcher is detached first, so no init file is processed while tearing down. Settings
        /// and Thresholds are disposed and cleared before the suitcase, so clearing InputSuitcase
        /// disposes it without unloading their configurations.
        /// </summary>
        protected override void OnDispose()
        {
            if (_fileWatcher != null)
            {
                _fileWatcher.Created -= FileWatcherEvent;
                _fileWatcher.Changed -= FileWatcherEvent;
                _fileWatcher.Dispose();
                _fileWatcher = null;
            }

            Settings?.Dispose();
            Settings = null;

            Thresholds?.Dispose();
            Thresholds = null;

            if (_configurationService != null)
            {
                _configurationService.LibraryPathChanged -= OnLibraryPathChanged;
                _configurationService = null;
            }

            if (SamplesCollection != null)
            {
                SamplesCollection.CollectionChanged -= Files_CollectionChanged;
                SamplesCollection = null;
            }

            _reader?.Dispose();

            InputSuitcase = null;
            base.OnDispose();
        }

        #endregion Overrides
    }
}
