/*
 * Exports analysis results to a VCF file by building a command line for the external
 * apt-format-result.exe and running it through APT2EngineHandler. The constructor finds the input
 * copy-number file and the annotation file. Export then calls GetFormatedCommandLine, which sets
 * OutputFileName, optionally writes a temporary sample-filter file, and adds the alternate-name
 * flags. While the tool runs, engine events update the dialog service's progress and message.
 * OutputFolder and OutputName must be set before Export, because the output path and log path come
 * from them, and the error handler also reads OutputFileName.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Input;
using AGATHA_ResultViews.Table.Column;
using AGATHA_ResultViews.Table.Row;
using AGATHA_ResultViews.Table.SampleTable;
using AGATHA_Resources;
using DataAccess;
using DataAccess.CommonEventArgs;
using DataAccess.Services;
using Prism.Mvvm;

namespace AGATHA_ResultViews.FormatResults.VcfExport
{
    /// <summary>
    /// Bindable view model for the VCF export dialog, holding the user's choices and the parameters
    /// passed to the external formatter.
    /// </summary>
    internal class VcfExportVm : BindableBase
    {
        private bool _isEnabledSelectedSamples;
        /// <summary>
        /// Returns the dialog service given to the constructor.
        /// </summary>
        public IDialogService GetDialogService()
        {
            return _dialogService;
        }
        private bool _exportSelectedSamplesOnly;
        private bool _hasErrorFile;
        private bool _hasErrorFolder;
        private bool _isExportUseAltSampleNames;
        private bool _isEnabledAltSampleNames;
        private readonly IDialogService _dialogService;
        private readonly IConfigurationService _configurationService;
        private readonly ILoggingService _logger;
        private readonly IAnalysisResult _result;
        private readonly ILibraryService _library;
        private readonly ISampleTableVM _sampleTableVM;
        private const string INFORMATION_TABLE_NAME = "Information";
        private string _outputFolder;
        private string _outputName;

        public VcfExportVm(IDialogService dialogsvrService, IConfigurationService configurationService,
                             IAnalysisResult result, ILoggingService logger, ILibraryService library, ISampleTableVM sampleTableVm)
        {
            Ensure.NotNull(dialogsvrService, "dialogsvrService");
            Ensure.NotNull(configurationService, "configurationService");
            Ensure.NotNull(logger, "logger");
            Ensure.NotNull(result, "result");
            Ensure.NotNull(library, "library");
            Ensure.NotNull(sampleTableVm, "sampleTableVm");

            _dialogService = dialogsvrService;
            _configurationService = configurationService;
            _logger = logger;
            _result = result;
            _library = library;
            _sampleTableVM = sampleTableVm;
            BrowseOutputCommand = new GenericCommand(OnBrowseOutputCommand, true);

            // Computed once at construction from Collection, so selecting rows afterwards does not
            // change whether the selected-samples option is enabled.
            IsEnabledSelectedSamples = _sampleTableVM.Collection.Any(r => r.IsSelected);
            // Alternate names are offered only when the result contains the sample attributes part
            // and the sample table has a column named exactly "Alternate Sample Name".
            IsEnabledAltSampleNames = _result.PartExists("AxiomAnalysisSuiteData\\SampleAttributes.txt") && _sampleTableVM.AllColumns.FirstOrDefault(c => c.ColumnName.Equals("Alternate Sample Name")) != null;

            // The HMM copy-number file is the first choice and is checked directly on disk.
            var inputCnDataFile = Path.Combine(_result.FilePath, "CNData\\AxiomHMM.cnv.a5");
            if(!File.Exists(inputCnDataFile))
            {
                // Fall back to the CN or CNVMix region calls file if present:
                inputCnDataFile = _result.FirstFilenameThatExists(new[] { "CNData\\AxiomCN.cnregioncalls.txt", "CNData\\AxiomCNVMix.cnregioncalls.txt" });
            }

            var inputAnnotationFile = GetAnnotationFile();

            // Each KeyValueParameter pairs a command-line flag with its value, and its ToString
            // output is what gets added to the command line.
            CNdataFile = new KeyValueParameter("--cn-region-calls-file", inputCnDataFile, "CN data file.", "", false, ParamFlags.NotRequired);
            AnnotationFile = new KeyValueParameter("--annotation-file", inputAnnotationFile, "CN data file.", "", false, ParamFlags.NotRequired);
            // Starts with no value and is filled with a temporary file path only when selected
            // samples are exported.
            SamplesListFile = new KeyValueParameter("--sample-filter-file", null, "Samples list file path", "File with the list of samples to export. Samples must be in current batch.", false, ParamFlags.NotRequired);

            // Assigning through the property also clears both error flags.
            OutputFolder = configurationService.ExportPath;
        }

        public ICommand BrowseOutputCommand { get; private set; }
        public bool IsEnabledSelectedSamples { get => _isEnabledSelectedSamples; set => SetProperty(ref _isEnabledSelectedSamples, value); }
        public bool ExportSelectedSamplesOnly
        {
            get => _exportSelectedSamplesOnly;
            set
            {
                SetProperty(ref _exportSelectedSamplesOnly, value);
            }
        }
        public bool IsExportUseAltSampleNames
        {
            get => _isExportUseAltSampleNames;
            set
            {
                SetProperty(ref _isExportUseAltSampleNames, value);
            }
        }

        public bool IsEnabledAltSampleNames
        {
            get => _isEnabledAltSampleNames;
            set
            {
                SetProperty(ref _isEnabledAltSampleNames, value);
                // Turning the option off also clears the user's choice, so hidden alternate-name
                // flags are never added to the command line.
                if (!value)
                {
                    IsExportUseAltSampleNames = false;
                }
            }
        }

        public bool HasErrorFolder { get => _hasErrorFolder; set => SetProperty(ref _hasErrorFolder, value); }
        public bool HasErrorFile { get => _hasErrorFile; set => SetProperty(ref _hasErrorFile, value); }

        public string OutputFolder
        {
            get => _outputFolder;
            set
            {
                // Raises the change notification unconditionally, and clears stale validation
                // errors whenever the user edits the path.
                _outputFolder = value;
                RaisePropertyChanged(nameof(OutputFolder));
                HasErrorFolder = false;
                HasErrorFile = false;
            }
        }
        public string OutputName
        {
            get => _outputName;
            set
            {
                _outputName = value;
                RaisePropertyChanged(nameof(OutputName));
                HasErrorFile = false;
                HasErrorFolder = false;
            }
        }

        public KeyValueParameter OutputFileName { get; set; }
        public KeyValueParameter CNdataFile { get; set; }
        public KeyValueParameter AnnotationFile { get; set; }
        public KeyValueParameter SamplesListFile { get; set; }

        public void OnBrowseOutputCommand()
        {
            // The folder is taken only when the dialog reports success, and only a non-empty
            // selection is saved as the default export path for later sessions.
            if (_dialogService.ShowSelectFolderDialog("Select output directory", out string selectedPath, OutputFolder))
            {
                OutputFolder = selectedPath;

                if (!string.IsNullOrEmpty(OutputFolder))
                {
                    _configurationService.ExportPath = OutputFolder;
                }
            }
        }

        public void Export()
        {
            // Stays empty unless a sample list file was written, so the cleanup in finally deletes
            // only a file this export created.
            var samplesList = string.Empty;

            var myApt2 = new APT2EngineHandler();
            try
            {
                var aptFormatResultpath = AppDomain.CurrentDomain.BaseDirectory;
                // The executable is expected in the application base directory, and its path is
                // quoted so spaces in the directory don't split the argument.
                aptFormatResultpath = KeyValueParameter.QuoteArg(Path.Combine(aptFormatResultpath, "apt-format-result.exe"));

                myApt2.GuiStatusMessage += OnGuiStatusMessages;
                myApt2.ProgressChanged += OnProgressChanged;
                myApt2.ProgressStart += OnProgressStart;
                myApt2.ProgressEnd += OnProgressEnd;
                myApt2.ErrorStatusMessage += OnErrorStatusmessage;

                _dialogService.Message = "Exporting to Vcf, please wait. This may take a few minutes...";
                _result.ProgressChanged += OnProgressChanged;

                // Must run before SamplesListFile.Value is read below, because this call creates
                // the temporary sample list and sets OutputFileName.
                var formatedCommandLine = GetFormatedCommandLine();
                if (ExportSelectedSamplesOnly)
                {
                    samplesList = SamplesListFile.Value;
                }
                _logger.Information($"Info {aptFormatResultpath} {formatedCommandLine}");

                _dialogService.Message = "Calling Format Results ...";
                _dialogService.Progress = 0;
                myApt2.RunApt2Exe(aptFormatResultpath, formatedCommandLine, true);

                _dialogService.Message = null;

                // Opens the folder that holds the generated .vcf file once the tool has returned.
                ResourcesUtils.OpenFolderInExplorer(Path.GetDirectoryName(OutputFileName.Value));
            }
            catch (Exception ex)
            {
                // Failures are only logged and never rethrown, so a missing annotation file, for
                // example, ends the export quietly after its message box.
                Console.WriteLine(ex);
                _logger.Error(ex);
            }
            finally
            {
                // Handlers are removed whether the run succeeded or failed, so a reused engine
                // does not keep calling back into this view model.
                myApt2.GuiStatusMessage -= OnGuiStatusMessages;
                myApt2.ErrorStatusMessage -= OnErrorStatusmessage;
                myApt2.ProgressChanged -= OnProgressChanged;
                myApt2.ProgressStart -= OnProgressStart;
                myApt2.ProgressEnd -= OnProgressEnd;
                // Removes the temporary sample list after the tool has read it.
                if (!(string.IsNullOrEmpty(samplesList)) && File.Exists(samplesList))
                {
                    File.Delete(samplesList);
                }
            }
        }

        /// <summary>
        /// Start and end both reset the bar to zero, and real progress comes only from
        /// OnProgressChanged.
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
        /// Progress events carry both a value and a status text, and both are shown in the dialog.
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

        private void OnErrorStatusmessage(object sender, ErrorStatusMessageEventArgs e)
        {
            try
            {
                _dialogService.Message = e.Message;
                // The log path is the output path with its extension changed, for example
                // C:\out\run.vcf gives C:\out\run.log, which matches the --log-file argument.
                string msg = e.Message + $"\n\nPlease review the following log for more information:\n{ Path.ChangeExtension(OutputFileName.Value, ".log")}";
                _logger.Information(msg);
                _dialogService.ShowMessage(msg, "Export VCF");
            }
            catch
            {
                // Fallback that shows only the bare message if building the detailed one fails,
                // for example when OutputFileName has not been set yet.
                _dialogService.Message = e.Message;
                _dialogService.ShowMessage(e.Message);
            }
        }

        private string GetFormatedCommandLine()
        {
            var cmdSb = new List<string>();
            // For example, OutputFolder "C:\exports" and OutputName "batch1" give
            // "C:\exports\batch1.vcf".
            OutputFileName = new KeyValueParameter("--export-vcf-file", Path.Combine(OutputFolder, OutputName + ".vcf"), "Output file name", "Export output file path. Relative/absolute supported. If file does not exist, an attempt is made to create it.", false, ParamFlags.NotRequired);

            cmdSb.Add(OutputFileName.ToString());
            cmdSb.Add(CNdataFile.ToString());
            cmdSb.Add(AnnotationFile.ToString());
            cmdSb.Add("--export-chr-shortname true");

            // The check runs after the arguments are added, and the thrown exception is caught and
            // logged by Export.
            if (string.IsNullOrEmpty(AnnotationFile.Value))
            {
                _dialogService.ShowMessage("annotation-file is not found", "Error");
                throw new FileNotFoundException("annotation-file is not found");
            }


            if (ExportSelectedSamplesOnly)
            {
                // Takes the IDs of selected rows from FullCollection rather than Collection.
                var selectedRows = _sampleTableVM.FullCollection
                                .Where(s => s.IsSelected)
                                .Select(i => i.ID);
                // GetTempFileName creates an empty file, and the writer overwrites it because
                // append is false.
                SamplesListFile.Value = Path.GetTempFileName();
                using (var writer = new StreamWriter(SamplesListFile.Value, false))
                {
                    // The file has a header line "cel_files" followed by one sample ID per line,
                    // for example "cel_files\nA1\nB2".
                    writer.Write("cel_files" + "\n" + string.Join("\n", selectedRows));
                }

                cmdSb.Add(SamplesListFile.ToString());
            }

            if (IsExportUseAltSampleNames)
            {
                cmdSb.Add("--export-alternate-sample-names true");
                // The attributes file path is quoted so it stays one argument.
                var sampleAttributesFile = KeyValueParameter.QuoteArg(Path.Combine(_result.FilePath, "AxiomAnalysisSuiteData\\SampleAttributes.txt"));
                cmdSb.Add("--sample-attributes-file " + sampleAttributesFile);
            }

            // The leading space produces a double space after joining, which does not change how
            // the arguments are split.
            cmdSb.Add(" --log-file " + KeyValueParameter.QuoteArg(Path.Combine(Path.ChangeExtension(OutputFileName.Value, ".log"))));

            // Arguments are joined with single spaces in the order they were added, starting with
            // the output file.
            return string.Join(" ", cmdSb);
        }

        /// <summary>
        /// A bare file name gets the package library path, for example "x.annot.db" with "D:\lib"
        /// gives "D:\lib\x.annot.db", while a name that already has a directory is returned
        /// unchanged.
        /// </summary>
        private static string AppendLibraryPathIfRequired(string orgFname, string libPath) => string.IsNullOrEmpty(Path.GetDirectoryName(orgFname)) ? Path.Combine(libPath, orgFname) : orgFname;

        private string GetAnnotationFile()
        {
            var packageLibPath = _library.GetPathByPackage(_result.ArrayTypePackageName);

            // Gathers files from every analysis step whose name ends with "annotation-file" and
            // whose file name is set, resolves their paths, and removes duplicates while keeping
            // the first occurrence in step order.
            var annoFileList = _result.GetAnalysisConfiguration()
                                        .Steps
                                        .SelectMany(s => s.AnalysisFiles.Where(af => af.Name.EndsWith("annotation-file") &&
                                                                                     !string.IsNullOrEmpty(af.FileName)))
                                        .Select(af => AppendLibraryPathIfRequired(af.FileName, packageLibPath))
                                        .GroupBy(x => x)
                                        .Select(y => y.First());

            // Uses the first candidate that the library accepts for this result, and otherwise the
            // library's own annotation file for the result.
            return annoFileList.Where(annotFile => _library.CheckAnnotationFile(annotFile, _result)).FirstOrDefault()
                   ?? _library.GetAnnotationFile(_result);
        }
    }
}
