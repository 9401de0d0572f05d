/*
 * Builds and runs an apt-format-result.exe command line that exports copy-number data for IGV. The
 * constructor decides which options exist by checking the current sample selection and the
 * Alternate Sample Name column. It then opens the first CNData file whose name contains "cnv.a5"
 * and adds one checkbox Parameter for each data group found in it. Export hooks engine events to
 * the dialog's progress and message, builds the arguments with GetFormatedCommandLine, runs the
 * tool, then opens the output folder. Its finally block unhooks the engine handlers whether the
 * run succeeds or throws.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows.Input;
using AGATHA_ResultViews.PcaGraph.Data;
using AGATHA_Resources;
using DataAccess;
using DataAccess.CommonEventArgs;
using DataAccess.Services;
using Prism.Mvvm;
using AGATHA_ResultViews.Table.Row;
using AGATHA_ResultViews.Table.SampleTable;

namespace AGATHA_ResultViews.FormatResults.IgvExport
{
    internal class IgvExportVm : BindableBase
    {
        private bool _isEnabledSelectedSamples;
        private bool _exportSelectedSamplesOnly;
        private bool _hasErrorFile;
        private bool _hasErrorFolder;
        private bool _isExportUseAltSampleNames;
        private bool _isEnabledAltSampleNames;
        private readonly IDialogService _dialogService;
        private readonly IConfigurationService _configurationService;
        private readonly ILoggingService _logger;
        private readonly IAnalysisResult _result;
        private readonly ISampleTableVM _sampleTableVM;

        public IDialogService GetDialogService()
        {
            return _dialogService;
        }

        public ICommand BrowseSnpListCommand { get; private set; }
        public ICommand BrowseOutputCommand { get; private set; }
        public ICommand ClearSnpListCommand { get; private set; }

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

        public bool IsEnabledAltSampleNames
        {
            get => _isEnabledAltSampleNames;
            set
            {
                SetProperty(ref _isEnabledAltSampleNames, value);
                if (!value) //if IsEnabledAltSampleNames is false, then cannot be set to true.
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

        public KeyValueParameter OutputFolder { get; set; }
        public KeyValueParameter OutputFilePrefix { get; set; }
        public KeyValueParameter CNdataFile { get; set; }
        public KeyValueParameter SamplesListFile { get; set; }
        public KeyValueParameter SamplesListFileParam { get; set; }
        public ObservableCollection<Parameter> Parameters { get; set; }

        public IgvExportVm(IDialogService dialogsvrService, IConfigurationService configurationService, 
            IAnalysisResult result, ILoggingService logger, ISampleTableVM sampleTableVm )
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
            _sampleTableVM = sampleTableVm;

            BrowseOutputCommand = new GenericCommand(OnBrowseOutputCommand, true);

            // This is evaluated only once, from the visible Collection, so selecting rows later
            // does not enable the option.
            IsEnabledSelectedSamples = _sampleTableVM.Collection.Any(r => r.IsSelected);

            // Both conditions must hold: the attributes part exists in the result, and a column is
            // named exactly "Alternate Sample Name" (case-sensitive). A false value also forces
            // IsExportUseAltSampleNames off through the setter.
            IsEnabledAltSampleNames = _result.PartExists(@"AxiomAnalysisSuiteData\SampleAttributes.txt") && _sampleTableVM.AllColumns.FirstOrDefault(c => c.ColumnName.Equals("Alternate Sample Name")) != null;
            
            // EnumerateFiles throws if the CNData folder is missing. The match is a case-sensitive
            // substring test, and the first hit follows file-system enumeration order rather than
            // sorted order. With no match the path is null.
            string cnDataPath = Directory.EnumerateFiles(Path.Combine(_result.FilePath, "CNData"))
                .FirstOrDefault(x => x.Contains("cnv.a5"));

            CNdataFile = new KeyValueParameter("--igv-cndata-file", cnDataPath, "CN data file.", "", false, ParamFlags.NotRequired);
            SamplesListFile = new KeyValueParameter("--igv-sample-filter-file", null, "Samples list file path", "File with the list of samples to export. Samples must be in current batch.", false, ParamFlags.NotRequired);

            OutputFolder = new KeyValueParameter("--igv-out-dir", _configurationService.ExportPath, "Output directory", "Export output folder path. Relative/absolute supported. If path does not exist, an attempt is made to create it.", false, ParamFlags.NotRequired);
            OutputFilePrefix = new KeyValueParameter("--igv-output-prefix", null, "Output file prefix", "Output prefix append at the start of output file names. Current timestamp will be used if left empty.", false, ParamFlags.NotRequired);

            Parameters = new ObservableCollection<Parameter>();

            // The reader is disposed as soon as probing ends. Only data groups actually present in
            // the file become options, so the offered exports follow the file's content.
            using (var reader = new Hdf5SegmentCopyNumberReader())
            {
                reader.Open(cnDataPath);
                if (reader.ContainsDataGroup("baf"))
                {
                    Parameters.Add(new Parameter("--igv-export-cnv-baf", "BAF", "Export CNV B-allele frequency (BAF) information", false, ParamFlags.NotRequired));
                }

                if (reader.ContainsDataGroup("log2ratio"))
                {
                    Parameters.Add(new Parameter("--igv-export-cnv-log2ratio", "Log2Ratio", "Export CNV log2ratio information", false, ParamFlags.NotRequired));
                }

                if (reader.ContainsDataGroup("copynumber"))
                {
                    Parameters.Add(new Parameter("--igv-export-cnv-copynumber", "Copy Number", "Export CNV copynumber information", false, ParamFlags.NotRequired));
                }

                if (reader.ContainsDataGroup("smoothsignal"))
                {
                    Parameters.Add(new Parameter("--igv-export-cnv-smooth-signal", "Smooth signal", "Export CNV smooth signal information", false, ParamFlags.NotRequired));
                }

                if (reader.ContainsDataGroup("loh_segment"))
                {
                    Parameters.Add(new Parameter("--igv-export-seg-loh", "LOH_Segment", "Export loss of homozygosity (LOH) segment information", false, ParamFlags.NotRequired));
                }

                if (reader.ContainsDataGroup("cn_segment"))
                {
                    Parameters.Add(new Parameter("--igv-export-seg-cn", "CN_Segment", "Export copynumber state segment information", false, ParamFlags.NotRequired));
                }
            }

            // Unlike the PartExists test above, this checks the attributes file directly on disk
            // under the result's FilePath.
            if (File.Exists(Path.Combine(_result.FilePath, @"AxiomAnalysisSuiteData\SampleAttributes.txt")))
            {
                Parameters.Add(new Parameter("--igv-export-sample-attributes", "Sample Attributes", "Export sample attributes", false, ParamFlags.NotRequired));
            }

            // This swaps in a new collection sorted by DisplayName, so the UI lists, for example,
            // "BAF" before "Log2Ratio" before "Smooth signal" whatever order the groups were found
            // in.
            Parameters = new ObservableCollection<Parameter>(Parameters.OrderBy(x => x.DisplayName));
        }

        public void OnBrowseOutputCommand()
        {
            // The dialog opens at the current folder value. A confirmed choice is also saved to
            // ExportPath, which later constructors use as their default.
            if (_dialogService.ShowSelectFolderDialog("Select output directory", out string selectedPath, OutputFolder.Value))
            {
                OutputFolder.Value = selectedPath;
                _configurationService.ExportPath = OutputFolder.Value;
            }
        }

        public void Export()
        {
            var attributesFilepath = string.Empty;
            var engine = new APT2EngineHandler();
            try
            {
                var aptFormatResultPath = AppDomain.CurrentDomain.BaseDirectory;
                aptFormatResultPath = KeyValueParameter.QuoteArg(Path.Combine(aptFormatResultPath, "apt-format-result.exe"));

                // Handlers are attached before the run so engine progress and messages reach the
                // dialog. All five are detached again in the finally block.
                engine.GuiStatusMessage += OnGuiStatusMessages;
                engine.ProgressChanged += OnProgressChanged;
                engine.ProgressStart += OnProgressStart;
                engine.ProgressEnd += OnProgressEnd;
                engine.ErrorStatusMessage += OnErrorStatusmessage;

                // Sets the dialog text shown while the export starts. The dialog's Message and
                // Progress are updated again from the engine handlers during the run.
                _dialogService.Message = "Exporting to IGV, please wait. This may take a few minutes...";

                _result.ProgressChanged += OnProgressChanged;

                string execCmdLine = GetFormatedCommandLine();

                _logger.Information($"Info {aptFormatResultPath} {execCmdLine}");
                _dialogService.Message = $"Calling Format Results ...";
                _dialogService.Progress = 0;

                // Only after this call returns are the message cleared and the folder opened. An
                // exception skips both steps and goes to the catch block.
                engine.RunApt2Exe(aptFormatResultPath, execCmdLine, true);

                _dialogService.Message = null;

                ResourcesUtils.OpenFolderInExplorer(OutputFolder.Value);
            }
            catch (Exception e)
            {
                // The exception is written out and logged, not rethrown, so the caller cannot tell
                // a failed export from a successful one.
                Console.WriteLine(e);
                _logger.Error(e);
            }
            finally
            {
                engine.GuiStatusMessage -= OnGuiStatusMessages;
                engine.ErrorStatusMessage -= OnErrorStatusmessage;
                engine.ProgressChanged -= OnProgressChanged;
                engine.ProgressStart -= OnProgressStart;
                engine.ProgressEnd -= OnProgressEnd;

                if (!string.IsNullOrEmpty(attributesFilepath) && File.Exists(attributesFilepath))
                {
                    File.Delete(attributesFilepath);
                }
            }
        }

        private void OnProgressEnd(object sender, EventArgs e)
        {
            // The progress bar is reset to zero both when the engine reports start and when it
            // reports end.
            _dialogService.Progress = 0;
        }

        private void OnProgressStart(object sender, ProgressStartEventArgs e)
        {
            _dialogService.Progress = 0;
        }

        private void OnProgressChanged(object sender, ProgressEventArgs e)
        {
            // Each progress event replaces both the bar value and the status text with the
            // engine's values.
            _dialogService.Progress = e.Progress;
            _dialogService.Message = e.Status;
        }

        private void OnGuiStatusMessages(object sender, GuiStatusMessageEventArgs e)
        {
            _dialogService.Message = e.Message;
        }

        private void OnErrorStatusmessage(object sender, ErrorStatusMessageEventArgs e)
        {
            // If building or showing the detailed message throws, the catch block still sets the
            // message and shows the raw engine text, so the error is not lost.
            try
            {
                _dialogService.Message = e.Message;

                string message = e.Message + "\n\nPlease review the following log for more information:\n" +
                                 Path.Combine($"\"{OutputFolder.Value}\"", OutputFolder.Value + ".log");

                _logger.Information(message);

                _dialogService.ShowMessage(message, "Export IGV");
            }
            catch
            {
                _dialogService.Message = e.Message;
                _dialogService.ShowMessage(e.Message);
            }
        }

        private string GetFormatedCommandLine()
        {
            // Arguments are collected in order and joined with spaces at the end. The fixed flag
            // that turns on IGV formatting comes first, followed by the output folder parameter in
            // its string form.
            List<string> commandLineArgs = new List<string> { "--run-format-igv true", $"{OutputFolder}" };

            string filePrefix;
            // The test uses the parameter's rendered text, not its Value. When that text is empty,
            // the local time formatted as yyyyMMdd_HHmmss becomes the prefix. The prefix also
            // names the log file at the end.
            if (string.IsNullOrEmpty($"{OutputFilePrefix}"))
            {
                filePrefix = DateTime.Now.ToString("yyyyMMdd_HHmmss");
                commandLineArgs.Add($"--igv-output-prefix {filePrefix}");
            }
            else
            {
                filePrefix = OutputFilePrefix.Value;
                commandLineArgs.Add($"{OutputFilePrefix}");
            }

            commandLineArgs.Add($"{CNdataFile}");

            if (ExportSelectedSamplesOnly)
            {
                // Selected rows are taken from FullCollection, whereas the constructor's enable
                // check uses Collection. Only the row IDs are written.
                var selectedSampleNames = _sampleTableVM.FullCollection.Where(s => s.IsSelected).Select(i => i.ID);

                // GetTempFileName creates an empty file and returns its path. The file is then
                // overwritten, so selected IDs A and B give the content "cel_files\nA\nB", with no
                // trailing newline.
                SamplesListFile.Value = Path.GetTempFileName();

                using (var sw = new StreamWriter(SamplesListFile.Value, false))
                {
                    sw.Write("cel_files\n" + string.Join("\n", selectedSampleNames));
                }

                commandLineArgs.Add($"{SamplesListFile}");
            }

            // Only ticked options are passed, each rendered through its own string form.
            IEnumerable<string> checkedParameters = Parameters.Where(param => param.IsChecked)
                 .Select(param => $"{param}");

            commandLineArgs.AddRange(checkedParameters);

            if (IsExportUseAltSampleNames)
            {
                commandLineArgs.Add("--igv-export-alternate-sample-names true");
            }

            // The attributes file path is needed by either alternate-name or attribute export. It
            // is added once if any rendered argument contains either flag.
            if (commandLineArgs.FirstOrDefault(x => x.Contains("--igv-export-alternate-sample-names") || x.Contains("--igv-export-sample-attributes")) != null)
            {
                string sampleAttributesPart = Path.Combine(_result.FilePath, @"AxiomAnalysisSuiteData\SampleAttributes.txt");
                string sampleAttributesFile = KeyValueParameter.QuoteArg(sampleAttributesPart);

                commandLineArgs.Add("--igv-sample-attributes-file  " + sampleAttributesFile);
            }

            // The log goes into the output folder as the prefix plus ".log", so prefix "run1" and
            // folder "C:\out" give "C:\out\run1.log".
            commandLineArgs.Add(" --log-file " + KeyValueParameter.QuoteArg(Path.Combine(OutputFolder.Value, filePrefix + ".log")));

            return string.Join(" ", commandLineArgs);
        }
    }
}
