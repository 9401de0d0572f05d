/*
 * Compares the open batch with a second batch the user picks, by running the external ps-bac
 * program. The browse command puts a chosen folder through a chain of checks and only then stores
 * it in OtherBatchFolder. RunBAlleleFrequencyTest builds a command line from the log path, both
 * batch folders, an optional probeset file picked by CurrentSNPSet, and the QC output folder. It
 * then runs the program through an engine handler and relays that handler's progress and message
 * events to the dialog service. Handlers are attached for the run and detached in a finally block.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.XPath;
using System.Windows.Input;
using AGATHA_Library;
using AGATHA_Resources;
using AGATHA_ResultViews.FormatResults;
using AxiomAPTAnalysisBL;
using DataAccess;
using DataAccess.CommonEventArgs.EventHandlers;
using DataAccess.Services;

namespace AGATHA_ResultViews.Table.BAlleleFrequency
{
    class CreateBAlleleFrequencyTestDialogVM : BaseVM
    {
        const string EXE_FILE = "ps-bac.exe";
        const string LOG_FILE = "ps-bac.log";
        const string OUTPUT_NAME = "BAC_test.txt";

        readonly IAnalysisResult _result;
        readonly IDialogService _dialogService;
        readonly IDirectoryService _directoryService;
        readonly IFileService _fileService;
        readonly ILoggingService _loggingService;
        public ICommand BrowseOtherBatchFolderCommand { get; }

        /// <summary>
        /// Probeset ids that are written to a pid file when SNPsInTable is chosen.
        /// </summary>
        readonly List<string> _probesets;

        /// <summary>
        /// QC subfolder of the open batch that is passed as the output folder; a failed run deletes
        /// BAC_test.txt from here.
        /// </summary>
        string OutputFolder { get; set; }
        private bool _hasErrorFolder;
        private string _otherBatchFolder;
        private SNPSet _currentSNPSet;

        /// <summary>
        /// Picks which probesets ps-bac receives: AllSNPs adds no pid file, RecommendedSNPs uses
        /// SNPolisher\Recommended.ps if it exists, and SNPsInTable writes _probesets to a temp
        /// file.
        /// </summary>
        public enum SNPSet { AllSNPs, SNPsInTable, RecommendedSNPs }

        public CreateBAlleleFrequencyTestDialogVM(IDialogService dialogService, ILoggingService logService, IDirectoryService directoryService, IFileService fileService, IAnalysisResult result, List<string> probesets)
        {
            Ensure.NotNull(dialogService, "dialogService");
            Ensure.NotNull(logService, "logService");
            Ensure.NotNull(directoryService, "directoryService");
            Ensure.NotNull(fileService, "fileService");
            Ensure.NotNull(probesets, "probesets");

            _result = result;
            _dialogService = dialogService;
            _loggingService = logService;
            _directoryService = directoryService;
            _fileService = fileService;
            _probesets = probesets;

            BrowseOtherBatchFolderCommand = new GenericCommand(OnBrowseOtherBatchFolderCommand, true);
            // For example, an open batch at C:\B1 gives an output folder of C:\B1\QC.
            OutputFolder = Path.Combine(_result.FilePath, @"QC");

        }

        /// <summary>
        /// This flag is cleared only when OtherBatchFolder changes, and its setter notifies on
        /// every set, even when the value is the same.
        /// </summary>
        public bool HasErrorFolder
        {
            get { return _hasErrorFolder; }
            set
            {
                _hasErrorFolder = value;
                OnPropertyChanged("HasErrorFolder");
            }
        }
        public string OtherBatchFolder
        {
            get { return _otherBatchFolder; }
            set
            {
                // When SetField reports no change, the method returns, so picking the same folder
                // again leaves the error flag alone.
                if (!SetField(ref _otherBatchFolder, value))
                    return;

                HasErrorFolder = false;
            }
        }

        public SNPSet CurrentSNPSet
        {
            get { return _currentSNPSet; }
            set
            {
                _currentSNPSet = value;
                OnPropertyChanged("CurrentSNPSet");
            }
        }

        public string LogFilename
        {
            // For example, C:\B1\Logs\ps-bac.log; this path goes to ps-bac and is quoted in engine
            // error messages.
            get { return Path.Combine(_result.FilePath, "Logs", LOG_FILE); }
        }

        void OnBrowseOtherBatchFolderCommand()
        {
            // If no folder has been chosen yet, the browser opens in the parent of the open
            // batch's directory; otherwise it reopens at the current choice.
            string initialDir = string.IsNullOrEmpty(OtherBatchFolder) ? Directory.GetParent(_result.DirectoryPath).FullName : OtherBatchFolder;
            if (!_dialogService.ShowSelectFolderDialog("Select other batch directory", out string directory, initialDir))
                return;
            // Picking the same folder again, in any letter case, does nothing.
            if (string.Equals(directory, OtherBatchFolder, StringComparison.InvariantCultureIgnoreCase))
                return;
            // The choice is compared case-insensitively with the open batch's FilePath, so a batch
            // cannot be tested against itself.
            if (directory.ToLower().Equals(_result.FilePath.ToLower()))
            {
                ShowError("You have selected the currently open batch. Please select a different batch.");
                return;
            }
            // The checks stop at the first failure, which is logged and shown. A missing folder, a
            // ValidateFolder failure and a missing batch_info.xml all give the same message.
            if (!_directoryService.Exists(directory))
            {
                ShowError("Directory is not a valid Axiom Analysis Suite folder.");
                return;
            }
            List<string> errorMsgs = AbstractAnalysisWorkflow.ValidateFolder(directory);
            if (errorMsgs != null && errorMsgs.Count > 0)
            {
                ShowError("Directory is not a valid Axiom Analysis Suite folder.");
                return;
            }

            string xmlBatchFile = Path.Combine(directory, "AxiomAnalysisSuiteData\\batch_info.xml");
            if (!_fileService.Exists(xmlBatchFile))
            {
                ShowError("Directory is not a valid Axiom Analysis Suite folder.");
                return;
            }

            // Only batches whose batch_info.xml records the automated_qc workflow mode are
            // accepted.
            if (!WorkflowModeEqual(xmlBatchFile, "automated_qc"))
            {
                ShowError("Directory was not generated with the Best Practices workflow.");
                return;
            }

            string fullNameBlob = Path.Combine(directory, @"AxiomAnalysisSuiteData\All_genotypes_by_snps.CHP.bin");
            if (!_fileService.Exists(fullNameBlob))
            {
                ShowError("Directory is missing the blob (All_genotypes_by_snps.CHP.bin).");
                return;
            }

            // Only a folder that passes every check is stored, and storing it goes through the
            // setter, which clears HasErrorFolder.
            OtherBatchFolder = directory;
        }

        /// <summary>
        /// Walks the SuitcaseInfo/Parameter elements of batch_info.xml for one whose key attribute
        /// is WorkflowMode and deserializes its value attribute. It then compares the result's
        /// WorkflowName with workflowName using exact, case-sensitive equality. If no parameter
        /// yields a mode, it returns false.
        /// </summary>
        bool WorkflowModeEqual(string batchInfoFilename, string workflowName)
        {
            WorkflowMode batchWorkflowMode = null;
            using (var streamReader = new StreamReader(batchInfoFilename))
            {
                // DTDs are ignored and no resolver is set, so the file's document type
                // declarations and external references are not loaded.
                XPathDocument doc = new XPathDocument(XmlReader.Create(streamReader, new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore, XmlResolver = null }));
                XPathNavigator nav = doc.CreateNavigator();
                XPathNodeIterator it = nav.Select("SuitcaseInfo/Parameter");
                while (it.MoveNext())
                {
                    string key = it.Current.GetAttribute("key", string.Empty);
                    string value = it.Current.GetAttribute("value", string.Empty);
                    if (key == "WorkflowMode")
                    {
                        batchWorkflowMode = WorkflowMode.Deserialize(value);
                    }
                    // The loop stops at the first WorkflowMode that deserializes to a non-null
                    // value; if a value deserializes to null, scanning goes on.
                    if (batchWorkflowMode != null)
                        break;
                }
            }
            return batchWorkflowMode != null && batchWorkflowMode.WorkflowName.Equals(workflowName);
        }

        /// <summary>
        /// Logs the message as an error and shows it under the dialog's title.
        /// </summary>
        void ShowError(string msg)
        {
            _loggingService.Error(msg);
            _dialogService.ShowMessage(msg, CreateBAlleleFrequencyTestDialog.MessageTitle);
        }

        /// <summary>
        /// Requires ps-bac.exe in the application base directory; if it is missing, this is
        /// reported and the method returns without running. Otherwise it runs the program with the
        /// FormatCmd arguments. A Failed status deletes BAC_test.txt from the output folder and
        /// throws ApplicationException to the caller.
        /// </summary>
        public void RunBAlleleFrequencyTest()
        {
            IAPT2EngineHandler aptHandler = null;
            try
            {
                string exeFilename = _directoryService.BaseDirectory;
                exeFilename = Path.Combine(exeFilename, EXE_FILE);
                if (!_fileService.Exists(exeFilename))
                {
                    string msg = "The system cannot find the file \"" + exeFilename + "\". " + CreateBAlleleFrequencyTestDialog.MessageTitle + " could not be run.";

                    _loggingService.Error(msg);
                    _dialogService.ShowMessage(msg, CreateBAlleleFrequencyTestDialog.MessageTitle);
                    return;
                }
                // Quoting happens after the existence check, because that check needs the bare
                // path.
                exeFilename = KeyValueParameter.QuoteArg(exeFilename);

                aptHandler = Bootstrapper.Resolve<IAPT2EngineHandler>();
                aptHandler.GuiStatusMessage += OnGuiStatusMessages;
                aptHandler.ProgressChanged += OnProgressChanged;
                aptHandler.ProgressStart += OnProgressStart;
                aptHandler.ProgressEnd += OnProgressEnd;
                aptHandler.ErrorStatusMessage += OnErrorStatusmessage;

                _dialogService.Message = "Updating Batch files, please wait. This may take a few minutes...";
                // The result's own progress is also relayed to the dialog, and this subscription
                // is made before Disconnect is called.
                _result.ProgressChanged += OnProgressChanged;
                _result.Disconnect();

                // Building the command can write the table probeset file, so it has to happen
                // before ps-bac starts.
                string processCmd = FormatCmd();

                _loggingService.Information("Info " + exeFilename + "  " + processCmd);

                _dialogService.Message = "Calling ps-bac ...";
                _dialogService.Progress = 0;

                DataAccess.ExecutionStatus status = aptHandler.RunApt2Exe(exeFilename, processCmd, true);
                if (status == DataAccess.ExecutionStatus.Failed)
                {
                    string file = Path.Combine(OutputFolder, OUTPUT_NAME);
                    _fileService.Delete(file);
                    throw new ApplicationException(CreateBAlleleFrequencyTestDialog.MessageTitle + " did not complete properly.");
                }
            }
            finally
            {
                // The finally block runs on success, on a Failed status, on an exception and on
                // the early return. The null check covers leaving before the handler was resolved.
                _dialogService.Message = null;
                if (aptHandler != null)
                {
                    aptHandler.GuiStatusMessage -= OnGuiStatusMessages;
                    aptHandler.ErrorStatusMessage -= OnErrorStatusmessage;
                    aptHandler.ProgressChanged -= OnProgressChanged;
                    aptHandler.ProgressStart -= OnProgressStart;
                    aptHandler.ProgressEnd -= OnProgressEnd;
                }
            }
        }

        /// <summary>
        /// Progress resets to 0 at both the start and the end of an engine progress phase.
        /// </summary>
        void OnProgressEnd(object sender, EventArgs e)
        {
            _dialogService.Progress = 0;
        }

        void OnProgressStart(object sender, DataAccess.CommonEventArgs.ProgressStartEventArgs e)
        {
            _dialogService.Progress = 0;
        }

        /// <summary>
        /// Each progress event updates both the percentage and the status text.
        /// </summary>
        void OnProgressChanged(object sender, DataAccess.CommonEventArgs.ProgressEventArgs e)
        {
            _dialogService.Progress = e.Progress;
            _dialogService.Message = e.Status;
        }

        void OnGuiStatusMessages(object sender, DataAccess.CommonEventArgs.GuiStatusMessageEventArgs e)
        {
            _dialogService.Message = e.Message;
        }

        /// <summary>
        /// Shows an engine error with the quoted log path appended, for example the message
        /// followed by "C:\B1\Logs\ps-bac.log". If building or showing that text throws, the bare
        /// message is shown instead, without a title.
        /// </summary>
        void OnErrorStatusmessage(object sender, DataAccess.CommonEventArgs.ErrorStatusMessageEventArgs e)
        {
            try
            {
                _dialogService.Message = e.Message;

                string messageBoxText = e.Message + "\n\nPlease review the following log for more information:\n" + string.Format(@"""" + LogFilename + @"""");
                _loggingService.Information(messageBoxText);
                _dialogService.ShowMessage(messageBoxText, CreateBAlleleFrequencyTestDialog.MessageTitle);
            }
            catch
            {
                _dialogService.Message = e.Message;
                _dialogService.ShowMessage(e.Message);
            }
        }

        /// <summary>
        /// Arguments come in a fixed order: the log file, the open batch as
        /// --batch-folder-casecontrol, the chosen batch as --batch-folder-case, an optional
        /// --pid-file, then --output-dir. For example, with C:\B1 open, C:\B2 chosen and AllSNPs,
        /// this gives --log-file C:\B1\Logs\ps-bac.log --batch-folder-casecontrol C:\B1
        /// --batch-folder-case C:\B2 --output-dir C:\B1\QC, with each path passed through QuoteArg.
        /// </summary>
        string FormatCmd()
        {
            string cmd = "--log-file ";
            cmd += KeyValueParameter.QuoteArg(LogFilename);
            cmd += " --batch-folder-casecontrol ";
            cmd += KeyValueParameter.QuoteArg(_result.FilePath);
            cmd += " --batch-folder-case ";
            cmd += KeyValueParameter.QuoteArg(OtherBatchFolder);
            cmd = AddPIDFileCmd(cmd);
            cmd += " --output-dir ";
            cmd += KeyValueParameter.QuoteArg(OutputFolder);
            return cmd;
        }
        protected string AddPIDFileCmd(string paramCmd)
        {
            // If Recommended.ps is missing, no pid file is added, which is the same as AllSNPs.
            if (CurrentSNPSet == SNPSet.RecommendedSNPs)
            {
                string pid_file = Path.Combine(_result.FilePath, "SNPolisher", "Recommended.ps");
                if (_fileService.Exists(pid_file))
                {
                    paramCmd += " --pid-file ";
                    paramCmd += KeyValueParameter.QuoteArg(pid_file);
                }
            }
            else if (CurrentSNPSet == SNPSet.SNPsInTable)
            {
                string outputFileName = Path.Combine(_result.FilePath, "Temp", @"snpsummary_table_probesets.txt");
                // The table probeset file in the open batch's Temp folder is rewritten on every
                // run and always passed.
                WritePidFile(outputFileName);
                paramCmd += " --pid-file ";
                paramCmd += KeyValueParameter.QuoteArg(outputFileName);
            }
            return paramCmd;
        }
        protected void WritePidFile(string outputFilename)
        {
            // With append set to false, any existing file is overwritten.
            using (StreamWriter writer = new StreamWriter(outputFilename, false))
            {
                // Writes a probeset_id header and then one id per line, with no trailing newline.
                // For example, ids p1 and p2 give three lines, and an empty list leaves just the
                // header followed by a newline.
                writer.Write("probeset_id\n" + string.Join("\n", _probesets));
            }
        }
    }
}
