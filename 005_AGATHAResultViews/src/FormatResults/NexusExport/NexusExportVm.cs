/*
 * Runs an export of a result's copy-number data by building a command line for
 * apt-format-result.exe, taken from the application's base directory, and running it through
 * APT2EngineHandler. The constructor sets the CN data file, an empty samples list parameter and an
 * output folder taken from configuration, and decides which options are enabled from the sample
 * table and the result's parts. Export subscribes to the handler's events, builds the arguments
 * with GetFormatedCommandLine, runs the tool while forwarding progress and messages to the dialog
 * service, and unsubscribes in finally. Exporting selected samples only writes their IDs to a
 * temporary file whose path becomes one of the arguments.
 */
using AGATHA_Resources;
using AGATHA_ResultViews.Table.Column;
using AGATHA_ResultViews.Table.Row;
using AGATHA_ResultViews.Table.SampleTable;
using DataAccess;
using DataAccess.CommonEventArgs;
using DataAccess.Services;
using Prism.Mvvm;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Input;

namespace AGATHA_ResultViews.FormatResults.NexusExport
{
    /// <summary>
    /// Properties bound through SetProperty raise change notifications only when the value actually
    /// changes.
    /// </summary>
    internal class NexusExportVm : BindableBase
    {

        #region Fields

        bool _isEnabledSelectedSamples;
        bool _exportSelectedSamplesOnly;
        bool _hasErrorFile;
        bool _hasErrorFolder;
        bool _isExportUseAltSampleNames;
        bool _isEnabledAltSampleNames;
        readonly IDialogService _dialogService;
        readonly IConfigurationService _configurationService;
        readonly ILoggingService _logger;
        readonly IAnalysisResult _result;
        #endregion

        #region Public Properties

        /// <summary>
        /// Gives other code the dialog service passed to the constructor.
        /// </summary>
        public IDialogService GetDialogService() => _dialogService;

        /// <summary>
        /// Supplies the selection state and the sample IDs used for selected-only exports.
        /// </summary>
        public ISampleTableVM SampleTableVM { get; set; }

        #region Commands

        public ICommand BrowseOutputCommand { get; private set; }

        #endregion


        #region Properties
        /// <summary>
        /// Set once in the constructor from the selection in Collection and not recomputed in this
        /// class.
        /// </summary>
        public bool IsEnabledSelectedSamples
        {
            get => _isEnabledSelectedSamples;
            set => SetProperty(ref _isEnabledSelectedSamples, value);
        }
        public bool ExportSelectedSamplesOnly
        {
            get => _exportSelectedSamplesOnly;
            set => SetProperty(ref _exportSelectedSamplesOnly, value);
        }

        public bool IsExportUseAltSampleNames
        {
            get => _isExportUseAltSampleNames;
            set => SetProperty(ref _isExportUseAltSampleNames, value);
        }

        /// <summary>
        /// Turning this off also clears IsExportUseAltSampleNames, so a disabled option cannot add
        /// alternate-name arguments to the command line.
        /// </summary>
        public bool IsEnabledAltSampleNames
        {
            get => _isEnabledAltSampleNames;
            set
            {
                SetProperty(ref _isEnabledAltSampleNames, value);
                if (!value)
                {
                    IsExportUseAltSampleNames = false;
                }
            }
        }

        public bool HasErrorFolder
        {
            get => _hasErrorFolder;
            set => SetProperty(ref _hasErrorFolder, value);
        }

        public bool HasErrorFile
        {
            get => _hasErrorFile;
            set => SetProperty(ref _hasErrorFile, value);
        }

        /// <summary>
        /// The ToString output of these parameters is appended to the argument list in
        /// GetFormatedCommandLine.
        /// </summary>
        public KeyValueParameter OutputFolder { get; set; }
        public KeyValueParameter CNdataFile { get; set; }
        public KeyValueParameter SamplesListFile { get; set; }
        public KeyValueParameter SamplesListFileParam { get; set; }

        #endregion
        #endregion Public Properties

        #region Constructor(s)
        public NexusExportVm(IDialogService dialogsvrService,
            IConfigurationService configurationService,
            IAnalysisResult result , ILoggingService logger, ISampleTableVM sampleTableVm)
        {
            Ensure.NotNull(dialogsvrService, nameof(dialogsvrService));
            Ensure.NotNull(configurationService, nameof(configurationService));
            Ensure.NotNull(logger, nameof(logger));
            Ensure.NotNull(result, nameof(result));
            Ensure.NotNull(sampleTableVm, nameof(sampleTableVm));
            _dialogService = dialogsvrService;
            _configurationService = configurationService;    
            _logger = logger;
            _result = result;
            SampleTableVM = sampleTableVm;
            BrowseOutputCommand = new GenericCommand(OnBrowseOutputCommand, true);
            // Exporting selected samples only is offered only when at least one row in Collection
            // is selected at construction.
            IsEnabledSelectedSamples = SampleTableVM.Collection.Any(r => r.IsSelected);
            // Alternate names need both the SampleAttributes.txt part under AxiomAnalysisSuiteData
            // and a sample table column named exactly "Alternate Sample Name".
            IsEnabledAltSampleNames = _result.PartExists(Path.Combine("AxiomAnalysisSuiteData","SampleAttributes.txt"))
                && SampleTableVM.AllColumns.FirstOrDefault(c => c.ColumnName.Equals("Alternate Sample Name")) != null;

            // The CN data file is the first file in the result's CNData folder whose path contains
            // "cnv.a5", or null if none matches; Directory.EnumerateFiles throws if the folder
            // does not exist.
            string cnDataPath = Path.Combine(_result.FilePath, "CNData");
            string cnDataFile = Directory.EnumerateFiles(cnDataPath).FirstOrDefault(x => x.Contains("cnv.a5"));
            CNdataFile = new("--cnv-cndata-file", cnDataFile, "CN data file.", "", false, ParamFlags.NotRequired);
            // Starts with no value; GetFormatedCommandLine sets it to a temp file path only for
            // selected-only exports.
            SamplesListFile = new("--cnv-sample-filter-file", null, "Samples list file path", "File with the list of samples to export. Samples must be in current batch.", false, ParamFlags.NotRequired);
            // The output folder starts at the export path stored in configuration.
            OutputFolder = new("--cnv-out-dir", _configurationService.ExportPath, "Output directory", "Export output folder path. Relative/absolute supported. If path does not exist, an attempt is made to create it.", false, ParamFlags.NotRequired);
        }
        #endregion


        #region Methods

        public void OnBrowseOutputCommand()
        {
            // The folder dialog opens at the current output folder, and the chosen folder is also
            // saved as the configured export path so the next instance starts there.
            if (_dialogService.ShowSelectFolderDialog("Select output directory", out var selectName, OutputFolder.Value))
            {
                OutputFolder.Value = selectName;
                _configurationService.ExportPath = OutputFolder.Value;
            }
        }
        public void Export()
        {
            var logFile = string.Empty;
            var apt2EngineHandle = new APT2EngineHandler();
            try
            {
                var appDir = AppDomain.CurrentDomain.BaseDirectory;
                var exe = KeyValueParameter.QuoteArg(Path.Combine(appDir, "apt-format-result.exe"));
                // Handler events are wired before the run and removed in finally, so the handler
                // stops calling into this instance whether or not the run succeeds.
                apt2EngineHandle.GuiStatusMessage += OnGuiStatusMessages;
                apt2EngineHandle.ProgressChanged += OnProgressChanged;
                apt2EngineHandle.ProgressStart += OnProgressStart;
                apt2EngineHandle.ProgressEnd += OnProgressEnd;
                apt2EngineHandle.ErrorStatusMessage += OnErrorStatusmessage;
                _dialogService.Message = "Exporting to Nexus, please wait. This may take a few minutes...";
                _result.ProgressChanged += OnProgressChanged;

                // The full command line is logged at information level before the run.
                string paramString = GetFormatedCommandLine();
                _logger.Information("Info " + exe + " " + paramString);
                _dialogService.Message = "Calling Format Results ...";
                _dialogService.Progress = 0;
                apt2EngineHandle.RunApt2Exe(exe, paramString, true);
                // Once the tool returns, the status message is cleared and the output folder is
                // opened in the file browser.
                _dialogService.Message = null;
                ResourcesUtils.OpenFolderInExplorer(OutputFolder.Value);
            }
            catch (Exception ex)
            {
                // Failures are written to the console and the log and are not rethrown, so callers
                // of Export are not told that the export failed.
                Console.WriteLine(ex);
                _logger.Error(ex);
            }
            finally
            {
                apt2EngineHandle.GuiStatusMessage -= OnGuiStatusMessages;
                apt2EngineHandle.ErrorStatusMessage -= OnErrorStatusmessage;
                apt2EngineHandle.ProgressChanged -= OnProgressChanged;
                apt2EngineHandle.ProgressStart -= OnProgressStart;
                apt2EngineHandle.ProgressEnd -= OnProgressEnd;
                if (!string.IsNullOrEmpty(logFile) && File.Exists(logFile))
                {
                    File.Delete(logFile);
                }
            }
        }

        private void OnProgressEnd(object sender, EventArgs e)
        {
            // Both the start and end events reset progress to 0; only OnProgressChanged carries
            // real progress and status text.
            _dialogService.Progress = 0;
        }

        private void OnProgressStart(object sender, ProgressStartEventArgs e)
        {
            _dialogService.Progress = 0;
        }

        private void OnProgressChanged(object sender, ProgressEventArgs e)
        {
            _dialogService.Progress = e.Progress;
            _dialogService.Message = e.Status;
        }

        private void OnGuiStatusMessages(object sender, GuiStatusMessageEventArgs e)
        {
            _dialogService.Message = e.Message;
        }

        private void OnErrorStatusmessage(object sender, ErrorStatusMessageEventArgs e)
        {
            // Shows the tool's error in an OK box with a log path appended; if building or showing
            // that message throws, it falls back to the bare message with no title.
            try
            {
                _dialogService.Message = e.Message;
                string msgDlg = e.Message + "\n\nPlease review the following log for more information:\n" + Path.Combine($"\"{OutputFolder.Value}\"", OutputFolder.Value + ".log");
                _logger.Information(msgDlg);
                _dialogService.ShowMessage(msgDlg, "Export Nexus", DialogButtons.OK, false);
            }
            catch
            {
                _dialogService.Message = e.Message;
                _dialogService.ShowMessage(e.Message, null, DialogButtons.OK, false);
            }
        }

        private string GetFormatedCommandLine()
        {
            // The arguments are always "--run-format-cnv true", the output folder and the CN data
            // file, then optional sample filter and alternate-name arguments, then a log file, all
            // joined with spaces.
            List<string> strParms = new() { "--run-format-cnv true" };
            strParms.Add(OutputFolder.ToString());
            strParms.Add(CNdataFile.ToString());
            if (ExportSelectedSamplesOnly)
            {
                // Selected rows are read from FullCollection, and their IDs are written out.
                var sampleNames = SampleTableVM.FullCollection.Where(s => s.IsSelected).Select(i => i.ID);

                // Each call creates a new temp file and writes the header "cel_files" followed by
                // one ID per line, so IDs S1 and S2 give "cel_files\nS1\nS2".
                SamplesListFile.Value = Path.GetTempFileName();
                using (StreamWriter textFile = new StreamWriter(SamplesListFile.Value, append: false))
                {
                    textFile.Write("cel_files\n" + string.Join("\n", sampleNames));
                }
                
                strParms.Add(SamplesListFile.ToString());
            }

            if (IsExportUseAltSampleNames)
            {
                // Alternate names add two arguments: the enabling flag and the quoted path to
                // SampleAttributes.txt inside the result.
                strParms.Add($"--cnv-export-alternate-sample-names true");
                var altNameFilePath = KeyValueParameter.QuoteArg(Path.Combine(_result.FilePath, "AxiomAnalysisSuiteData","SampleAttributes.txt"));
                strParms.Add($"--cnv-sample-attributes-file {altNameFilePath}");
            }

            // The log file goes in the output folder and is named with the current local time to
            // the second plus ".nexus.cnv.log"; its path is quoted.
            strParms.Add(" --log-file " + KeyValueParameter.QuoteArg(Path.Combine(OutputFolder.Value, DateTime.Now.ToString("yyyyMMdd_HHmmss") + ".nexus.cnv.log")));
            return string.Join(" ", strParms);
        }

        #endregion
    }
}
