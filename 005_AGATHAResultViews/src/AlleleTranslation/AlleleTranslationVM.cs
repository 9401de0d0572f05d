/*
 * View model for an allele-translation export. It fills annotation, translation and metabolizer
 * choices from the library for the result's array package, restores the last choices from profile
 * settings, and writes each later change back through the property setters.
 * PerformAlleleTranslation builds an output folder from OutputFolder and OutputName, may write a
 * selected-sample list and a sample-attribute file, then writes an XML job-order file through
 * CreateJOFile. It runs an external executable through APT2EngineHandler, passing that job file,
 * and forwards the handler's progress and status events to the dialog service. The analysis result
 * is disconnected for the run and reconnected in the finally block.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Input;
using System.Xml;
using AGATHA_AnalysisSetup;
using AGATHA_Library;
using AGATHA_Resources;
using AGATHA_ResultViews.FormatResults;
using AGATHA_ResultViews.Table;
using AGATHA_ResultViews.Table.SampleTable;
using DataAccess;
using DataAccess.CommonEventArgs;
using DataAccess.Services;
using DataAccess.Interfaces;

namespace AGATHA_ResultViews.AlleleTranslation
{
    /// <summary>
    /// Binds the allele-translation options to the view. Each persisted setter writes to the
    /// AlleleTranslationConstants.ConfigGroupKey group, and the constructor reads the same keys
    /// back.
    /// </summary>
    public class AlleleTranslationVM : BaseVM
    {
        private readonly IConfigurationService _configurationService;
        private readonly IDialogService _dialogService;
        private readonly ILoggingService _logService;
        /// <summary>
        /// The analysis result whose ArrayTypePackageName picks the library files and whose
        /// DirectoryPath is passed to the tool as the batch folder. PerformAlleleTranslation
        /// disconnects it for the run and reconnects it in its finally block.
        /// </summary>
        private readonly IAnalysisResult _result;
        private readonly ILibraryService _libService;

        /// <summary>
        /// Each command is wired in the constructor to the public method of matching purpose
        /// through GenericCommand.
        /// </summary>
        public ICommand BrowseSnpListCommand { get; private set; }
        public ICommand ClearSnpListCommand { get; private set; }
        public ICommand BrowseOutputRootFolderCommand { get; private set; }
        public ICommand ClearMetabolizerCommand { get; private set; }
      
        private const string QuotedPath = "\"{0}\"";

        private List<string> _annots;

        /// <summary>
        /// Holds bare file names with no directory, sorted by LoadAnnotations.
        /// PerformAlleleTranslation joins the selected name to the package library folder to get
        /// the full path.
        /// </summary>
        public List<string> Annotations
        {
            get { return _annots; }
            set
            {
                _annots = value;
                OnPropertyChanged("Annotations");
            }
        }

        private string _selectedAnnotation;

        /// <summary>
        /// A null or empty value is stored as an empty string, and the setting is saved only when
        /// the value changes. If the field is still null, assigning null counts as no change, so
        /// nothing is raised or saved.
        /// </summary>
        public string SelectedAnnotation
        {
            get { return _selectedAnnotation; }
            set
            {
                if (_selectedAnnotation != value)
                {
                    _selectedAnnotation = string.IsNullOrEmpty(value) ? string.Empty : value;

                    OnPropertyChanged("SelectedAnnotation");

                    _configurationService.SetCurrentProfileSetting(AlleleTranslationConstants.LastAnnotKey, _selectedAnnotation, AlleleTranslationConstants.ConfigGroupKey);
                }
            }
        }

        private bool _exportSelectedSamplesOnly;

        /// <summary>
        /// When true, PerformAlleleTranslation writes the IDs of the selected sample-table rows to
        /// a temporary list and passes that list to the tool as a sample filter.
        /// </summary>
        public bool ExportSelectedSamplesOnly
        {
            get { return _exportSelectedSamplesOnly; }
            set
            {
                _exportSelectedSamplesOnly = value;
                OnPropertyChanged("ExportSelectedSamplesOnly");
            }
        }

        private bool _isEnabledSelectedSamples;

        /// <summary>
        /// Set once in the constructor, true only if at least one sample-table row was selected at
        /// that moment.
        /// </summary>
        public bool IsEnabledSelectedSamples
        {
            get { return _isEnabledSelectedSamples; }
            set
            {
                _isEnabledSelectedSamples = value;
                OnPropertyChanged("IsEnabledSelectedSamples");
            }
        }

        private bool HasSampleAttributes()
        {
            return _result.PartExists("AxiomAnalysisSuiteData\\SampleAttributes.txt");
        }

        private const string _quotedPath = "\"{0}\"";

        private List<string> _translations;

        /// <summary>
        /// Bare translation file names, filled by LoadTranslations and resolved against the library
        /// folder in the same way as Annotations.
        /// </summary>
        public List<string> Translations
        {
            get { return _translations; }
            set
            {
                _translations = value;
                OnPropertyChanged("Translations");
            }
        }

        private string _selectedTranslation;

        /// <summary>
        /// Same rules as SelectedAnnotation: null becomes empty, and the setting is saved only on a
        /// change, under LastTranslationKey.
        /// </summary>
        public string SelectedTranslation
        {
            get { return _selectedTranslation; }
            set
            {
                if (_selectedTranslation != value)
                {
                    _selectedTranslation = string.IsNullOrEmpty(value) ? string.Empty : value;

                    OnPropertyChanged("SelectedTranslation");

                    _configurationService.SetCurrentProfileSetting(AlleleTranslationConstants.LastTranslationKey, _selectedTranslation, AlleleTranslationConstants.ConfigGroupKey);
                }
            }
        }

        private List<string> _metabolizers;

        /// <summary>
        /// The list starts with an empty entry added by LoadMetabolizers, so the user can choose no
        /// metabolizer.
        /// </summary>
        public List<string> Metabolizers
        {
            get { return _metabolizers; }
            set
            {
                _metabolizers = value;
                OnPropertyChanged("Metabolizers");
            }
        }

        private bool _enableOrDisableCombinedAllHaplotypes;
        /// <summary>
        /// True only while no metabolizer is selected. SelectedMetabolizer sets it on every
        /// assignment, even when the selection itself does not change.
        /// </summary>
        public bool EnableOrDisableCombinedAllHaplotypes
        {
            get
            {
                return _enableOrDisableCombinedAllHaplotypes;
            }
            set
            {               
                if (_enableOrDisableCombinedAllHaplotypes == value) return;

                _enableOrDisableCombinedAllHaplotypes = value;

                OnPropertyChanged("EnableOrDisableCombinedAllHaplotypes");
            }
        }

        private string _selectedMetabolizer;

        /// <summary>
        /// Choosing a non-empty metabolizer forces MarkerFilter to FirstNamedHaplotype, which also
        /// saves that filter. Clearing the metabolizer makes the combined option available again
        /// but leaves MarkerFilter as it is. Only the file name is saved, so a full path is reduced
        /// to its last segment.
        /// </summary>
        public string SelectedMetabolizer
        {
            get { return _selectedMetabolizer; }
            set
            {
                EnableOrDisableCombinedAllHaplotypes = string.IsNullOrEmpty(value);

                if (_selectedMetabolizer != value)
                {
                    _selectedMetabolizer = string.IsNullOrEmpty(value) ? string.Empty : value;

                    if (!string.IsNullOrEmpty(value))
                    {
                        MarkerFilter = MarkerFilterEnum.FirstNamedHaplotype;
                    }
                    

                    OnPropertyChanged("SelectedMetabolizer");
                    _configurationService.SetCurrentProfileSetting(AlleleTranslationConstants.LastMetabolizerKey, Path.GetFileName(_selectedMetabolizer), AlleleTranslationConstants.ConfigGroupKey);

                }
            }
        }

        private List<string> _batchSnpList;

        /// <summary>
        /// Holds the names from the result's SNP list manager, plus the SNPolisher entry when that
        /// file exists. The reference check skips notification only when the same list instance is
        /// assigned.
        /// </summary>
        public List<string> BatchSnpList
        {
            get { return _batchSnpList; }
            set
            {
                if (_batchSnpList == value) return;

                _batchSnpList = value;

                OnPropertyChanged("BatchSnpList");
            }
        }

        private string _selectedSnpList;

        /// <summary>
        /// Holds either a list name from BatchSnpList or a full path chosen through
        /// OnBrowseSnpList. Null means no marker list is passed to the tool. This setting is not
        /// saved.
        /// </summary>
        public string SelectedSnpList
        {
            get { return _selectedSnpList; }
            set
            {
                if (_selectedSnpList != value)
                {
                    _selectedSnpList = value;

                    OnPropertyChanged("SelectedSnpList");
                }
            }
        }

        /// <summary>
        /// FirstNamedHaplotype is the first member, so it is the default value of _markerFilter
        /// until a saved value is parsed.
        /// </summary>
        public enum MarkerFilterEnum
        {
            FirstNamedHaplotype,
            CombinedAllHaplotypes
        }

        private MarkerFilterEnum _markerFilter;

        /// <summary>
        /// The enum name is saved as text, e.g. "CombinedAllHaplotypes", and the constructor turns
        /// it back into the enum with Enum.TryParse.
        /// </summary>
        public MarkerFilterEnum MarkerFilter
        {
            get
            {
                return _markerFilter;
            }
            set
            {
                if (_markerFilter != value)
                {
                    _markerFilter = value;
                    OnPropertyChanged("MarkerFilter");
                    _configurationService.SetCurrentProfileSetting(AlleleTranslationConstants.LastMarkerFilterKey, _markerFilter.ToString(), AlleleTranslationConstants.ConfigGroupKey);
                }
            }
        }
        private string _outputFolder;

        /// <summary>
        /// Changing either the folder or the name clears both error flags and raises change
        /// notification for both properties, because together they form one target path. Only the
        /// root folder is saved; the name is not.
        /// </summary>
        public string OutputFolder
        {
            get
            {
                return _outputFolder;
            }
            set
            {
                if (_outputFolder == value) return;
                _outputFolder = value;
                HasErrorOutputFolder = false;
                HasErrorOutputName = false;
                OnPropertyChanged("OutputName");
                OnPropertyChanged("OutputFolder");

                _configurationService.SetCurrentProfileSetting(AlleleTranslationConstants.OutputRootFolderKey, _outputFolder,
                    AlleleTranslationConstants.ConfigGroupKey);
            }
        }

        private bool _hasErrorOutputFolder;

        public bool HasErrorOutputFolder
        {
            get { return _hasErrorOutputFolder; }
            set
            {
                if (_hasErrorOutputFolder == value) return;
                _hasErrorOutputFolder = value;
                OnPropertyChanged("HasErrorOutputFolder");
            }
        }

        private string _outputName;

        /// <summary>
        /// Not saved. The constructor sets a fresh timestamp on each load, and
        /// PerformAlleleTranslation uses it both as a subfolder name and as the export name.
        /// </summary>
        public string OutputName
        {
            get
            {
                return _outputName;
            }
            set
            {
                if (_outputName == value) return;
                _outputName = value;
                HasErrorOutputName = false;
                HasErrorOutputFolder = false;
                OnPropertyChanged("OutputName");
                OnPropertyChanged("OutputFolder");
            }
        }

        private bool _hasErrorOutputName;

        public bool HasErrorOutputName
        {
            get { return _hasErrorOutputName; }
            set
            {
                if (_hasErrorOutputName == value) return;
                _hasErrorOutputName = value;
                OnPropertyChanged("HasErrorOutputName");
            }
        }

        private bool _isIncludeSampleAttributes;

        /// <summary>
        /// Has an effect only when SampleAttributesExist is also true; PerformAlleleTranslation
        /// checks both.
        /// </summary>
        public bool IsIncludeSampleAttributes
        {
            get
            {
                return _isIncludeSampleAttributes;
            }
            set
            {
                if (_isIncludeSampleAttributes == value) return;
                _isIncludeSampleAttributes = value;
                OnPropertyChanged("IsIncludeSampleAttributes");
            }
        }

        private bool _sampleAttributesExist;

        /// <summary>
        /// Set in the constructor from whether the result holds a SampleAttributes.txt part, and
        /// drives SampleAttributesHint.
        /// </summary>
        public bool SampleAttributesExist
        {
            get { return _sampleAttributesExist; }
            set
            {
                if (_sampleAttributesExist == value) return;

                _sampleAttributesExist = value;
                OnPropertyChanged("SampleAttributesExist");
            }
        }

        private string _sampleAttributesHint;

        public string SampleAttributesHint
        {
            get { return _sampleAttributesHint; }
            set
            {
                if(_sampleAttributesHint == value) return;
                _sampleAttributesHint = value;
                OnPropertyChanged("SampleAttributesHint");
            }
        }


        /// <summary>
        /// Supplies both the row selection for the sample filter list and the columns read by
        /// ExportSampleAttributesNew.
        /// </summary>
        private readonly ISampleTableTabVM _sampleTableTab;
       
        /// <summary>
        /// The choice lists must be loaded before the saved selections are restored, because each
        /// restored value is matched against its list.
        /// </summary>
        public AlleleTranslationVM(IConfigurationService configurationService, IDialogService dialogService, ILoggingService logService, ILibraryService libService, IAnalysisResult result, ISampleTableTabVM sampleTab)
        {
            _dialogService = dialogService;
            _logService = logService;
            _configurationService = configurationService;
            _result = result;
            _libService = libService;
            
            BrowseSnpListCommand = new GenericCommand(OnBrowseSnpList);
            BrowseOutputRootFolderCommand = new GenericCommand(BrowseOutputRootFolder);
            ClearSnpListCommand = new GenericCommand(OnClearSnpList);
            ClearMetabolizerCommand = new GenericCommand(OnClearMetabolizer);

            LoadAnnotations();
            LoadTranslations();
            LoadMetabolizers();
            LoadBatchSnpLists();

            // The saved value is reduced to a file name before matching. If no list entry equals
            // it, FirstOrDefault yields null; the field is still null, so the setter does nothing
            // and the saved setting stays as it was.
            var tmp = _configurationService.GetCurrentProfileSetting(AlleleTranslationConstants.LastAnnotKey, AlleleTranslationConstants.ConfigGroupKey);
            tmp = Path.GetFileName(tmp);

            SelectedAnnotation = _annots.FirstOrDefault(a => a.Equals(tmp));

            tmp = _configurationService.GetCurrentProfileSetting(AlleleTranslationConstants.LastTranslationKey, AlleleTranslationConstants.ConfigGroupKey);
            tmp = Path.GetFileName(tmp);
            SelectedTranslation = _translations.FirstOrDefault(a => a.Equals(tmp));

            tmp = _configurationService.GetCurrentProfileSetting(AlleleTranslationConstants.LastMetabolizerKey, AlleleTranslationConstants.ConfigGroupKey);
            tmp = Path.GetFileName(tmp);
            SelectedMetabolizer = _metabolizers.FirstOrDefault(a => a.Equals(tmp));
         

            var mfilter = _configurationService.GetCurrentProfileSetting(AlleleTranslationConstants.LastMarkerFilterKey, AlleleTranslationConstants.ConfigGroupKey);

            // An empty saved root folder falls back to the configuration service's ExportPath.
            var defOutputFolder = _configurationService.GetCurrentProfileSetting(AlleleTranslationConstants.OutputRootFolderKey, AlleleTranslationConstants.ConfigGroupKey);
            OutputFolder = string.IsNullOrEmpty(defOutputFolder) ? _configurationService.ExportPath : defOutputFolder;

            // The "hh" in the format is a 12-hour field, so 1 AM and 1 PM both give "01" in the
            // name.
            OutputName = DateTime.Now.ToString("yyyy-MM-dd-hhmmss");

            MarkerFilterEnum mfTemp;
            // If the saved text is missing or is not an enum name, TryParse fails and the default
            // FirstNamedHaplotype stays in place.
            if (Enum.TryParse(mfilter, out mfTemp))
                MarkerFilter = mfTemp;

            
            SampleAttributesExist = _result.PartExists("AxiomAnalysisSuiteData\\SampleAttributes.txt");

            _sampleTableTab = sampleTab;
            if (SampleAttributesExist)
            {
                SampleAttributesHint = "Sample Attribute information is available.";
            }
            else
            {
                SampleAttributesHint = "Sample Attribute information is not available.";
            }

            // Any returns a bool, so the selected-samples option is enabled only if at least one
            // row is selected when the view model is built.
            var selectionCount = sampleTab.Table.FullCollection.Any(r => r.IsSelected);
            IsEnabledSelectedSamples = selectionCount;
        }
        /// <summary>
        /// Stores the full path of the chosen file. If the dialog is cancelled, the current
        /// selection is kept.
        /// </summary>
        public void OnBrowseSnpList()
        {
            string fileName;
            if (_dialogService.ShowSelectFileDialog("Select ProbeSet List File", "All (*.ps,*.txt,*.tsv)|*.ps;*.txt;*.tsv|Probeset List (*.ps)|*.ps|Probeset List (*.txt)|*.txt|Probeset List (*.tsv)|*.tsv",
                out fileName))
            {
                SelectedSnpList = fileName;
            }
        }
        /// <summary>
        /// The dialog starts at the saved root folder, or at ExportPath if none is saved, not at
        /// the current OutputFolder. OutputFolder changes only if the user confirms.
        /// </summary>
        public void BrowseOutputRootFolder()
        {
            var defOutputFolder = _configurationService.GetCurrentProfileSetting(AlleleTranslationConstants.OutputRootFolderKey, AlleleTranslationConstants.ConfigGroupKey);
            string outputFolder;
            if (_dialogService.ShowSelectFolderDialog("Select Output Root Path", out outputFolder,
                                                        string.IsNullOrEmpty(defOutputFolder) ? _configurationService.ExportPath : defOutputFolder))
            {
                OutputFolder = outputFolder;
            }
        }


        public void OnClearSnpList()
        {
            SelectedSnpList = null;

        }

        /// <summary>
        /// Assigning null makes the setter store an empty string and re-enable the
        /// combined-haplotypes option.
        /// </summary>
        public void OnClearMetabolizer()
        {
            SelectedMetabolizer = null;
        }

        /// <summary>
        /// Sorts by the full library paths and then keeps only the file names for display.
        /// </summary>
        private void LoadAnnotations()
        {
            var li = _libService.GetAlleleTranslationAnnotations(_result.ArrayTypePackageName).OrderBy(q => q).ToList();
            var list = new List<string>();
            list.AddRange(li.Select(Path.GetFileName));
            Annotations = list;
        }

        private void LoadTranslations()
        {
            var li = _libService.GetAlleleTranslationTranslations(_result.ArrayTypePackageName).OrderBy(q => q).ToList();
            var list = new List<string>();
            list.AddRange(li.Select(Path.GetFileName));
            Translations = list;
        }

        /// <summary>
        /// The empty entry at index 0 is the "no metabolizer" choice. Selecting it leaves
        /// metabolizerFile null in PerformAlleleTranslation, so no metabolizer parameter is
        /// written.
        /// </summary>
        private void LoadMetabolizers()
        {
            var li = _libService.GetAlleleTranslationMetabolizers(_result.ArrayTypePackageName).OrderBy(q => q).ToList();
            var list = new List<string>();
            list.Insert(0,"");
            list.AddRange(li.Select(Path.GetFileName));
            Metabolizers = list;
        }

       
        /// <summary>
        /// If SNPolisher\Recommended.ps exists under the result directory, it is appended to the
        /// list from the SNP list manager and also preselected.
        /// </summary>
        private void LoadBatchSnpLists()
        {
            BatchSnpList = _result.SNPListManager.GetAllSNPListNames(null);

            var resultsDir = _result.DirectoryPath;
            var polPath = Path.Combine(resultsDir, "SNPolisher", "Recommended.ps");
            if (File.Exists(polPath))
            {
                BatchSnpList.Add(@"SNPolisher\Recommended.ps");
                SelectedSnpList = @"SNPolisher\Recommended.ps";
            }
        }
     
        /// <summary>
        /// Runs the whole export: it checks folder access, prepares folders and input files, writes
        /// the job-order file, runs the executable and reports the outcome. It returns early, with
        /// nothing created, if the output root is not accessible.
        /// </summary>
        public void PerformAlleleTranslation()
        {
            var handler = new APT2EngineHandler();

            // first, validate access to output folder.
            if (!GlobalConfiguration.CanAccessFolder(OutputFolder))
            {
                _dialogService.ShowMessage("Invalid access permissions for output folder:\n" + OutputFolder, "Allele Translation", DialogButtons.Ok);
                return;
            }

            // For example, root C:\Exports and name 2020-01-01-010203 give
            // C:\Exports\2020-01-01-010203; the job file goes in a Temp folder under it.
            string outputFolderPath = Path.Combine(OutputFolder, OutputName);
            string jobOrderFile = Path.Combine(outputFolderPath, "Temp", "AlleleTranslation.APT2Input"); 

            // Starts as Failed so that a run which never reaches the executable is still treated
            // as failed in the finally block.
            var execStatus = ExecutionStatus.Failed;

            try
            {
                // Disconnecting here pairs with the Connect call in finally, so the result is
                // reconnected even when an exception is thrown.
                _result.Disconnect();

                // Directory.CreateDirectory also creates missing parent folders and does nothing
                // if the folder already exists.
                CreateOutputFolder(outputFolderPath);

                CreateOutputFolder(Path.Combine(outputFolderPath, "Temp"));

                _dialogService.Message = "Updating Batch files, please wait. This may take a few minutes...";
                _dialogService.IsCancelling = false;
                _result.ProgressChanged += OnProgressChanged;

                _dialogService.Message = "Performing Allele Translation...";
                _ = _dialogService.ShowProgress;
                _dialogService.ShowProgress = false;

                // The executable is expected in the application's base directory under the name in
                // AlleleTranslationAlgConstants.
                var executableName = AppDomain.CurrentDomain.BaseDirectory;
                executableName = Path.Combine(executableName, AlleleTranslationAlgConstants.pgxTranslationExe);
                string logFile = Path.Combine(outputFolderPath, OutputName + "_translation.log");

                // Annotation, translation and metabolizer names are bare file names, so each is
                // joined to this package library folder to get a full path.
                var arglibFolder = _libService.GetPathByPackage(_result.ArrayTypePackageName);


                var annotFile = Path.Combine(arglibFolder, SelectedAnnotation);//for probe id
                var translationFile = Path.Combine(arglibFolder, SelectedTranslation);
                var metabolizerFile = string.IsNullOrEmpty(SelectedMetabolizer)
                    ? null
                    : Path.Combine(arglibFolder, SelectedMetabolizer);

                // The sample list starts with a "cel_files" header and has one ID per line with no
                // trailing newline, e.g. IDs a and b give "cel_files\na\nb". Its path stays in
                // _fileSampleListTemp and is passed to CreateJOFile.
                if (ExportSelectedSamplesOnly)
                {
                    _fileSampleListTemp = Path.Combine(outputFolderPath, "Temp", AlleleTranslationAlgConstants.tmpSampleListName);

                    var list = _sampleTableTab.Table.FullCollection.Where(s => s.IsSelected is true).Select(i => i.ID);

                    using (var writer = new StreamWriter(File.Create(_fileSampleListTemp)))
                    {
                        writer.Write("cel_files\n" + string.Join("\n", list));
                    }
                }




                string snpListFile = null;
                // Path.Combine returns the second part as it is when that part is rooted, so a
                // full path chosen by browsing is kept unchanged.
                if (SelectedSnpList != null)
                {
                    snpListFile = Path.Combine(_result.FilePath, SelectedSnpList);
                }


                // Becomes the text "true" for FirstNamedHaplotype and "false" for
                // CombinedAllHaplotypes, which is how the report filter parameter is written.
                var firstNamed = (MarkerFilter == MarkerFilterEnum.FirstNamedHaplotype).ToString().ToLower();



                // This file is written under the result directory's Temp folder, not under the
                // output folder.
                var sampleAttribFile = Path.Combine(_result.DirectoryPath, "Temp", "sample-attributes.txt");



                if (IsIncludeSampleAttributes && SampleAttributesExist)
                {
                    ExportSampleAttributesNew(sampleAttribFile);
                }

                // If the file is absent or attributes are not requested, null is passed, and
                // CreateJOFile then leaves out the sample-attributes parameter.
                if (!File.Exists(sampleAttribFile) || !IsIncludeSampleAttributes)
                {
                    sampleAttribFile = null;
                }




                CreateJOFile(jobOrderFile, executableName, null, translationFile, annotFile, OutputName, firstNamed, outputFolderPath,

                sampleAttribFile, logFile, metabolizerFile, snpListFile, _fileSampleListTemp);

                // Cancel is enabled only for the duration of the external run; the finally block
                // turns it off again and removes each handler subscription.
                _dialogService.IsCancellable = true;
                handler.GuiStatusMessage += OnGuiStatusMessages;
                handler.ProgressChanged += OnProgressChanged;
                handler.ProgressStart += OnProgressStart;
                handler.ProgressEnd += OnProgressEnd;
                handler.ErrorStatusMessage += OnErrorStatusMessage;


                // Only the job-order file and the log file are passed on the command line; every
                // other option travels inside the job-order XML.
                var cmdLine = GetFormattedCommandLine(jobOrderFile, logFile);
                execStatus = handler.RunApt2Exe(executableName, cmdLine, true);

                // Each non-success status gets its own message box. Any other status passes
                // silently, and the output folder is then opened.
                if (execStatus == ExecutionStatus.Failed)
                {
                    _dialogService.ShowMessage("Allele translation failed. Please review log files.", "Allele Translation", DialogButtons.Ok);
                }
                else if (execStatus == ExecutionStatus.CanceledByUser)
                {
                    _dialogService.ShowMessage("Allele translation cancelled by user.", "Allele Translation", DialogButtons.Ok);
                }
                else if (execStatus == ExecutionStatus.TerminatedUnexpectedly)
                {
                    _dialogService.ShowMessage("Allele translation was terminated unexpectedly.", "Allele Translation", DialogButtons.Ok);
                }



            }


            catch (Exception ex)
            {
                Console.WriteLine(ex);
                // The message includes the exception text. Returning here still runs the finally
                // block, so the result is reconnected and the dialog state is reset.
                _dialogService.ShowMessage("Allele translation failed:\n" + ex.Message, "Allele Translation", DialogButtons.Ok);
                return;
            }
            finally
            {
                // Removes every handler subscription and resets the dialog's cancel, progress and
                // message state, then reconnects the result disconnected at the start.
                handler.GuiStatusMessage -= OnGuiStatusMessages;
                handler.ErrorStatusMessage -= OnErrorStatusMessage;
                handler.ProgressChanged -= OnProgressChanged;
                handler.ProgressStart -= OnProgressStart;
                handler.ProgressEnd -= OnProgressEnd;
                _dialogService.IsCancellable = false;

                _dialogService.ShowProgress = false;
                _dialogService.IsCancelling = false;
                _dialogService.Message = null;
                _result.Connect();

                string keepTemp = "false";
                // delete working directories and files
                if (string.IsNullOrEmpty(keepTemp) || Boolean.Parse(keepTemp))
                {
                    var tempOutputFolder = Path.Combine(outputFolderPath, "Temp");
                    if (Directory.Exists(tempOutputFolder))
                    {
                        Directory.Delete(tempOutputFolder, true);
                    }
                }
                if (execStatus != ExecutionStatus.Failed) //allow to keep extra folder levels for debugging errors in APT
                {

                    if (string.IsNullOrEmpty(keepTemp) || Boolean.Parse(keepTemp))
                    {
                        File.Delete(jobOrderFile);
                        Directory.Delete(outputFolderPath, true);
                    }
                }



            }

            // This runs after the finally block, including cancel and failure, but not after an
            // exception.
            ResourcesUtils.OpenFolderInExplorer(Path.Combine(OutputFolder, OutputName));
        }


        /// <summary>
        /// Writes a tab-separated attribute file from the sample table rather than from the stored
        /// binary part. The header lines begin with "#%", then comes a column row with "Experiment
        /// Id" first, then one line for each row in FullCollection. First throws if the table has
        /// no ID column, and PerformAlleleTranslation's catch reports that error.
        /// </summary>
        private  void ExportSampleAttributesNew(string sampleAttribFile) {

            var idCol = _sampleTableTab.Table.AllColumns.First(c => c.ColumnType == Table.Column.ColumnType.ID);


            // The columns are chosen by key prefix. The header row and the data rows both iterate
            // this same query, so the column order matches between them.
            var selectedCols = _sampleTableTab.Table.AllColumns.Where(c => c.ColumnKey.StartsWith("sample_attribute_"));

            var valueRetrievers = selectedCols.Select(c => c.GetStringValueRetriever()).ToList();
            var idRetriever = idCol.GetStringValueRetriever();
            var nameRetriever = idCol.GetStringValueRetriever();


            using (var w = new StreamWriter(sampleAttribFile, false))
            {
                w.WriteLine("## Sample Attribute Export from SampleAttributes.bin");
                w.WriteLine("##");
                w.WriteLine(string.Format("#%created={0}", DateTime.Now.ToLocalTime()));
                w.WriteLine("#%format-version=1");
                w.WriteLine(string.Format("#%num-samples={0}", _sampleTableTab.Table.FullCollection.Length));
                // The count includes the ID column, e.g. two attribute columns give
                // "#%num-columns=3". The sample count covers every row, not only selected ones.
                w.WriteLine(string.Format("#%num-columns={0}", selectedCols.Count() + 1));   //add 1 for id col
                w.WriteLine("#%id-column=Experiment Id");

                var sb = new StringBuilder();

                //add id 
                sb.Append("Experiment Id" + "\t");
                foreach (var col in selectedCols.Select(c => c.ColumnName))
                {


                    sb.Append(col);

                    sb.Append('\t');
                }

                w.WriteLine(sb.ToString().TrimEnd('\t'));



                foreach (var row in _sampleTableTab.Table.FullCollection)
                {
                    sb.Clear();
                    
                    // The ID is written without its extension, e.g. "S1.CEL" becomes "S1". A row
                    // whose ID can't be read or is empty gets no leading ID cell.
                    if (idRetriever.TryGetValue(row, out string id) && !string.IsNullOrEmpty(id))
                    {
                        sb.Append(Path.GetFileNameWithoutExtension(id));
                        sb.Append('\t');
                    }

                    foreach (var retriever in valueRetrievers)
                    {
                        // A value that can't be read becomes an empty cell, so the later columns
                        // stay in their positions.
                        if (!retriever.TryGetValue(row, out string val))
                        {
                            val = string.Empty;
                        }

                        sb.Append(val);
                        sb.Append('\t');
                    }


                    // TrimEnd removes every trailing tab, including those after trailing empty
                    // values, e.g. "S1\tx\t\t" is written as "S1\tx".
                    w.WriteLine(sb.ToString().TrimEnd('\t'));
                }



            }
        }


        private void ExportSampleAttributes(string sampleAttribFile)
        {
            var sampleStream = _result.GetStreamByName("AxiomAnalysisSuiteData\\SampleAttributes.bin", FileMode.Open, FileAccess.Read);
            var headerStream = _result.GetStreamByName("AxiomAnalysisSuiteData\\SampleAttributes.header.bin", FileMode.Open, FileAccess.Read);

            var reader = Bootstrapper.Resolve<IBinaryTableReader>();
            reader.Initialize(sampleStream, headerStream);


            using (var w = new StreamWriter(sampleAttribFile, false))
            {
                w.WriteLine("## Sample Attribute Export from SampleAttributes.bin");
                w.WriteLine("##");
                w.WriteLine(string.Format("#%created={0}", DateTime.Now.ToLocalTime()));
                w.WriteLine("#%format-version=1");
                w.WriteLine(string.Format("#%num-samples={0}", reader.RowCount));
                w.WriteLine(string.Format("#%num-columns={0}", reader.Columns.Length));
                w.WriteLine("#%id-column=Experiment Id");

                int idColumn = 0;
                foreach (var col in reader.Columns.Where(col => col.DisplayName.Equals("Sample Name")))
                {
                    idColumn = col.ColumnIndex;
                }

                var sb = new StringBuilder();

                //add id 
                sb.Append("Experiment Id" + "\t");

                foreach (var col in reader.Columns.Where(col => !col.DisplayName.Equals("Sample Name")))
                {


                    sb.Append(col.DisplayName);

                    sb.Append('\t');
                }

                w.WriteLine(sb.ToString().TrimEnd('\t'));


                while (reader.MoveNext())
                {
                    sb.Clear();

                    sb.Append(reader.Current.ColumnValues[idColumn]);

                    sb.Append('\t');

                    int i = 0;
                    foreach (var val in reader.Current.ColumnValues)
                    {
                        if (i++ != idColumn)
                        {
                            sb.Append(val);
                            sb.Append('\t');
                        }
                    }


                    w.WriteLine(sb.ToString().TrimEnd('\t'));
                }
            }
        }






        /// <summary>
        /// Creates the folder along with any missing parents, and does not fail if the folder
        /// already exists.
        /// </summary>
        private static void CreateOutputFolder(string path)
        {
            Directory.CreateDirectory(path);
        }

        private static string QuotePath(string orig)
        {
            return string.IsNullOrEmpty(orig) ? null : string.Format("\"{0}\"", orig);
        }
     
        /// <summary>
        /// For example: --arg-file followed by the quoted job-file path, then --log-file followed
        /// by the quoted log path. The quoting itself is done by KeyValueParameter.QuoteArg.
        /// </summary>
        private string GetFormattedCommandLine(string jobOrderFile, string logFile)
        {
            string cmdLine = "--arg-file " + KeyValueParameter.QuoteArg(jobOrderFile) + " --log-file " + KeyValueParameter.QuoteArg(logFile);                        
            return cmdLine;
        }


        /// <summary>
        /// Writes the job-order XML as nested elements: WorkflowStepParameters, ParameterFile,
        /// ParameterSet, Parameters, and one Parameter element per option holding name and
        /// currentValue attributes. Optional options are written only when their value is
        /// non-empty. Any exception makes it return false; otherwise it returns true.
        /// </summary>
        public bool CreateJOFile(string jofPath,string executableName, string callsTxtFile, string translationFile,
            string annotationFile, string exportName, string firstNamed, string outputFolder,
            string sampleAttributes, string logFile, string metabolizerFile = null, string snpListFile = null, string sampleFilterList = null)
        {
            try
            {
                // FileMode.Create replaces an existing file at the same path, and FileShare.None
                // blocks other access while it is being written.
                using (FileStream fs = new FileStream(jofPath, FileMode.Create, FileAccess.Write, FileShare.None))
                using (XmlTextWriter xmlWriter = new XmlTextWriter(fs, null))
                {
                    xmlWriter.Formatting = Formatting.Indented;
                    xmlWriter.WriteStartDocument();
                    // The same new GUID is written on both the root element and the ParameterFile
                    // element.
                    string guid = System.Guid.NewGuid().ToString();
                    xmlWriter.WriteStartElement("WorkflowStepParameters");
                    xmlWriter.WriteAttributeString("guid", guid);
                    xmlWriter.WriteAttributeString("wspType", "Analysis");
                    // The timestamp uses the current culture's default date format.
                    xmlWriter.WriteAttributeString("CreatedOn", DateTime.Now.ToString());


                    xmlWriter.WriteStartElement("ParameterFile");
                    xmlWriter.WriteAttributeString("guid", guid);


                    // *** Parameter Set: Allele Translation ***
                    xmlWriter.WriteStartElement("ParameterSet");
                    xmlWriter.WriteAttributeString("subGroupType", "SecondaryAnalysis");                 
                    xmlWriter.WriteAttributeString("executableName", executableName);


                    xmlWriter.WriteStartElement("Parameters");

                    {//batch folder
                        xmlWriter.WriteStartElement("Parameter");
                        xmlWriter.WriteAttributeString("name", "batch-folder");
                        xmlWriter.WriteAttributeString("currentValue", _result.DirectoryPath);
                        xmlWriter.WriteEndElement();
                    }

                    { //folder containing arguments
                        xmlWriter.WriteStartElement("Parameter");
                        xmlWriter.WriteAttributeString("name", AlleleTranslationAlgConstants.arglibFolder);
                        xmlWriter.WriteAttributeString("currentValue", _libService.GetPathByPackage(_result.ArrayTypePackageName));
                        xmlWriter.WriteEndElement();
                    }

                    {//full path of translation file
                        xmlWriter.WriteStartElement("Parameter");
                        xmlWriter.WriteAttributeString("name", AlleleTranslationAlgConstants.argTranslation);
                        xmlWriter.WriteAttributeString("currentValue", translationFile);      //full path
                        xmlWriter.WriteEndElement();
                    }

                    if (!string.IsNullOrEmpty(metabolizerFile))
                    {//full path of metabolizer file                        
                        xmlWriter.WriteStartElement("Parameter");
                        xmlWriter.WriteAttributeString("name", AlleleTranslationAlgConstants.argMetabolizer);
                        xmlWriter.WriteAttributeString("currentValue", metabolizerFile);
                        xmlWriter.WriteEndElement();
                    }

                    if (!string.IsNullOrEmpty(snpListFile))
                    {
                        xmlWriter.WriteStartElement("Parameter");
                        xmlWriter.WriteAttributeString("name", AlleleTranslationAlgConstants.argMarkerList);
                        xmlWriter.WriteAttributeString("currentValue", snpListFile);
                        xmlWriter.WriteEndElement();

                    }

                    { //full path of annotation file
                        xmlWriter.WriteStartElement("Parameter");
                        xmlWriter.WriteAttributeString("name", AlleleTranslationAlgConstants.argAnnotFile);
                        xmlWriter.WriteAttributeString("currentValue", annotationFile);
                        xmlWriter.WriteEndElement();
                    }

                    { // temp folder
                        xmlWriter.WriteStartElement("Parameter");
                        xmlWriter.WriteAttributeString("name", AlleleTranslationAlgConstants.argTmpFolder);
                        // The temp folder given to the tool is the same Temp folder
                        // PerformAlleleTranslation created under the output folder.
                        xmlWriter.WriteAttributeString("currentValue", Path.Combine(outputFolder, "Temp"));
                        xmlWriter.WriteEndElement();
                    }

                    { // export name
                        xmlWriter.WriteStartElement("Parameter");
                        xmlWriter.WriteAttributeString("name", AlleleTranslationAlgConstants.argExportName);
                        xmlWriter.WriteAttributeString("currentValue", exportName);
                        xmlWriter.WriteEndElement();
                    }

                    {// report filter
                        xmlWriter.WriteStartElement("Parameter");
                        xmlWriter.WriteAttributeString("name", AlleleTranslationAlgConstants.argReportFilter);
                        xmlWriter.WriteAttributeString("currentValue", firstNamed);
                        xmlWriter.WriteEndElement();
                    }

                    {//result folder, required
                        xmlWriter.WriteStartElement("Parameter");
                        xmlWriter.WriteAttributeString("name", AlleleTranslationAlgConstants.argReultFolder);
                        xmlWriter.WriteAttributeString("currentValue", outputFolder);
                        xmlWriter.WriteEndElement();
                    }


                    {//optional: need cn for cycling
                        // Copy-number region calls are added only when the returned path exists on
                        // disk; otherwise the parameter is left out.
                        var cnCallsFile = _result.FirstFilenameThatExists("CNData\\AxiomCN.cnregioncalls.txt",
                            "CNData\\AxiomCNVMix.cnregioncalls.txt");
                        if (File.Exists(cnCallsFile))
                        {
                            xmlWriter.WriteStartElement("Parameter");
                            xmlWriter.WriteAttributeString("name", AlleleTranslationAlgConstants.argCnRegionCallsFile);
                            xmlWriter.WriteAttributeString("currentValue", cnCallsFile);
                            xmlWriter.WriteEndElement();
                        }

                    }

                    if (!string.IsNullOrEmpty(sampleAttributes))
                    {
                        xmlWriter.WriteStartElement("Parameter");
                        xmlWriter.WriteAttributeString("name", AlleleTranslationAlgConstants.argSampleAttribs);
                        xmlWriter.WriteAttributeString("currentValue", sampleAttributes);
                        xmlWriter.WriteEndElement();
                    }

                    if (!string.IsNullOrEmpty(sampleFilterList))
                    {
                        xmlWriter.WriteStartElement("Parameter");
                        xmlWriter.WriteAttributeString("name", AlleleTranslationAlgConstants.sampleFilterFile);
                        xmlWriter.WriteAttributeString("currentValue", sampleFilterList);
                        xmlWriter.WriteEndElement();
                    }

                    // The three full end tags close Parameters, ParameterSet and ParameterFile in
                    // that order, and WriteEndDocument closes the root element.
                    xmlWriter.WriteFullEndElement();

                    xmlWriter.WriteFullEndElement();

                    xmlWriter.WriteFullEndElement();
                    xmlWriter.WriteEndDocument();
                    xmlWriter.Flush();
                }

            }
            catch (Exception ex)
            {
                return false;
            }
            return true;
        }





        /// <summary>
        /// Both start and end reset the bar to 0, so each run starts with an empty bar and leaves
        /// an empty one.
        /// </summary>
        private void OnProgressEnd(object sender, EventArgs e)
        {
            _dialogService.Progress = 0;
        }

        private void OnProgressStart(object sender, ProgressStartEventArgs e)
        {
            _dialogService.Progress = 0;
        }

        /// <summary>
        /// Sets both the bar and the status text from the same event. PerformAlleleTranslation
        /// subscribes it to the handler and to the result.
        /// </summary>
        private void OnProgressChanged(object sender, ProgressEventArgs e)
        {
            _dialogService.Progress = e.Progress;
            _dialogService.Message = e.Status;
        }

        private void OnGuiStatusMessages(object sender, GuiStatusMessageEventArgs e)
        {
            _dialogService.Message = e.Message;
        }

        /// <summary>
        /// If setting the message throws, the same text is set again and also shown in a message
        /// box with no title.
        /// </summary>
        private void OnErrorStatusMessage(object sender, ErrorStatusMessageEventArgs e)
        {
            try
            {
                _dialogService.Message = e.Message;
            }
            catch (Exception ex)
            {
                _dialogService.Message = e.Message;
                _dialogService.ShowMessage(e.Message, null, DialogButtons.Ok);
            }
        }

        /// <summary>
        /// Starts empty and is set only when selected samples are exported; an empty value makes
        /// CreateJOFile leave out the sample filter parameter.
        /// </summary>
        private string _fileSampleListTemp = string.Empty;
    }
}
