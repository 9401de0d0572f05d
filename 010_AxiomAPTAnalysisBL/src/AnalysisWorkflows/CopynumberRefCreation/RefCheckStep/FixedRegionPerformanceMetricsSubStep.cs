/*
 * Runs the CNV mix utility to compute fixed-region performance metrics from region details and
 * calls files in CNData. Execute builds the utility's arguments from the ref_check configuration,
 * writes them into an APT2 input XML and runs it. Whether or not the run succeeded, it then reads
 * numbered message headers from the CNVmixUtil QC file. On failure those messages become the
 * termination reason; on success they become analysis-result messages and a workflow warning.
 * FixedRegionPerformanceMetricsSettings carries a WriteQC flag.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using AGATHA.Pipeline;
using DataAccess;
using DataAccess.TextFile;

namespace AxiomAPTAnalysisBL.AnalysisWorkflows.CopynumberRefCreation.RefCheckStep
{
    
    public class FixedRegionPerformanceMetricsSubStep : RefPipelineAction
    {
        /// <summary>
        /// Sets the write-qc argument and, when false, causes the batch-folder arguments to be
        /// added.
        /// </summary>
        private readonly bool _writeQc;

        public override string Name
        {
            get { return "Fixed region performance metrics ref check"; }
        }

        public FixedRegionPerformanceMetricsSubStep(IWorkflowInfo workflow, double weight, bool writeQC, Action<double> addProgress) : base(workflow, weight, addProgress)
        {
            _writeQc = writeQC;
        }
        public override void Execute(ICopynumberRefCreationContext context)
        {
            // A missing utility executable throws instead of terminating, after its name is put
            // into the workflow message.
            if (!JobOrderHelper.CheckFileExistence(Path.Combine(JobOrderHelper.GetExePath(), Properties.Resources.AptCopyNumberCnvMixUtilExe)))
            {
                _workflow.Message =
                    Properties.Resources.APT_ExesMissing + " " +
                    Properties.Resources.AptCopyNumberCnvMixUtilExe;
                throw new Exception("The file(s) \"" + Properties.Resources.AptCopyNumberCnvMixUtilExe + "\" do not exist.");
            }

            var aptInputXMLPath = Path.Combine(_workflow.OutputPath, "Temp\\FixedRegionPerformanceMetrics.APT2Input");
            var aptAlgLog = Path.Combine(_workflow.OutputPath, "Logs\\FixedRegionPerformanceMetrics.log");
            List<KeyValuePair<string, string>> argFile = ReadAnalysisConfiguration(_workflow);

            // Empty only without a ref_check step; otherwise analysis-name and the path arguments
            // are always present.
            if (argFile.Count <= 0)
            {
                _workflow.Message = Properties.Resources.LibraryFileMissing;
                context.Terminate(); return;
            }

            var cnRefcheckDir = Path.Combine(_workflow.OutputPath, "CNData");
            var exePath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);


            if (!Directory.Exists(cnRefcheckDir))
            {
                Directory.CreateDirectory(cnRefcheckDir);
            }

            if (!JobOrderHelper.CreateInputXmlFile(_workflow, aptInputXMLPath, argFile, Path.Combine(exePath, Properties.Resources.AptCopyNumberCnvMixUtilExe)))
            {
                context.Terminate(Properties.Resources.LibraryFileMissing); return;
            }

            var execAptAlg = new ExecuteAPT2Analysis();
            execAptAlg.CurWorkflowStep = InterpretWorkflowProgress.WorkflowStepEnum.FixedRegionPerformanceMetrics;
            _workflow.Message = "Calling cnv mix util  ...... ";

            // The status is stored rather than checked at once, so the QC file can still be read
            // after a failed run and its messages used as the reason.
            ExecutionStatus status = execAptAlg.RunAnalysis(_workflow, aptInputXMLPath, aptAlgLog, ProcessAptProgress);

            var cnQcFileName = Path.Combine(cnRefcheckDir, "CNVmixUtil.cnregions.qc.txt");
            string[] qcMessages = null;
            // When the QC file is absent, qcMessages stays null and the generic texts below apply.
            if (File.Exists(cnQcFileName))
            {
                var cnQcParser = new CNRegionsQCSummaryTextTableReader();
                using (var s = new FileStream(cnQcFileName, FileMode.Open))
                {
                    cnQcParser.Initialize(s);
                }
                //Read message headers
                try
                {
                    // Collects headers named message-N and orders them by N as an integer.
                    // Substring(8) drops the eight characters of "message-", so message-2 sorts
                    // before message-10. A suffix that is not an integer makes int.Parse throw;
                    // the assignment then never happens, qcMessages stays null and only the error
                    // is logged.
                    qcMessages = cnQcParser.Headers
                        .Where(kvp => kvp.Key.StartsWith("message-"))
                        .Select(kvp => new KeyValuePair<int, string>(int.Parse(kvp.Key.Substring(8)), kvp.Value))
                        .OrderBy(kvp => kvp.Key)
                        .Select(kvp => kvp.Value)
                        .ToArray();
                }
                catch (Exception ex)
                {
                    context.WorkflowLogError(ex.Message);
                }
            }
            if (ExecutionStatus.Success != status)
            {
                // The first QC message, if any, is the termination reason, and all messages are
                // passed along. With no messages, the fixed text is used.
                context.Terminate(qcMessages?.FirstOrDefault() ?? "Check reference failed on fixed region performance metrics step.", qcMessages); return;
            }

            // On success every QC message is added to the analysis result, and the last one
            // becomes the workflow warning.
            if (qcMessages != null  && qcMessages.Any())
            {
                context.AddAnalysisResultMessage(qcMessages);
                var lastMessageOrDefault = qcMessages.LastOrDefault();
                // The array is non-empty here, so this is null only when the last header value
                // itself is null.
                if (lastMessageOrDefault != null)
                {
                    context.Workflow.WorkflowWarning = lastMessageOrDefault;
                }
            }
            
            SetProgress(1.0);
        }
        /// <summary>
        /// Returns an empty list without a ref_check step. When cn-util-arg-file is configured, it
        /// is copied into Temp with a ChangedSC prefix and that copy is passed as arg-file. Unlike
        /// the copy-number sub-step, the entry is not removed from the step's file list.
        /// </summary>
        public List<KeyValuePair<string, string>> ReadAnalysisConfiguration(IWorkflowInfo workflow)
        {
            JobOrderHelper.LogToFile("Workflow output path: " + workflow.OutputPath);
            var tempDir = Path.Combine(workflow.OutputPath, "Temp");
            JobOrderHelper.LogToFile("tempDir: " + tempDir);
            var aptTempDir = ConfigurationInfoHelper.GetAPTTempDir(workflow.OutputPath);
            JobOrderHelper.LogToFile("apt tempDir: " + aptTempDir);
            const string refCheckStepName = "ref_check";
            List<KeyValuePair<string, string>> argFile = new List<KeyValuePair<string, string>>();
            var refCheck = workflow.GetAnalysisConfig().Steps.FirstOrDefault(s => s.Name.Equals(refCheckStepName, StringComparison.OrdinalIgnoreCase));
            if (refCheck == null)
            {
                return argFile;
            }
            List<AnalysisFile> attributeList = refCheck.AnalysisFiles ?? new List<AnalysisFile>();

            const string cnUtilArgFile = "cn-util-arg-file";
            AnalysisFile aFile = attributeList.FirstOrDefault(a => a.Name.Equals(cnUtilArgFile, StringComparison.OrdinalIgnoreCase));
            if (aFile != null)
            {
                var argFileName = AppendLibraryPathIfRequired(aFile.FileName, workflow.LibraryPath);
                var fileName = Path.Combine(tempDir, "ChangedSC" + Path.GetFileName(aFile.FileName));
                JobOrderHelper.CopyLibXml(argFileName, fileName);
                argFile.Add(new KeyValuePair<string, string>("arg-file", fileName));
            }

            argFile.Add(new KeyValuePair<string, string>("analysis-name", "CNVmixUtil"));
            argFile.Add(new KeyValuePair<string, string>("analysis-files-path", workflow.LibraryPath));
            argFile.Add(new KeyValuePair<string, string>("out-dir", Path.Combine(workflow.OutputPath, "CNData")));
            // bool.ToString writes True or False with a leading capital.
            argFile.Add(new KeyValuePair<string, string>("write-qc", _writeQc.ToString()));
            // These input names point into CNData, the same folder the copy-number sub-step uses
            // as out-dir.
            argFile.Add(new KeyValuePair<string, string>("fixed-cn-region-details-file", Path.Combine(workflow.OutputPath, "CNData", "AxiomCNVmix.cnregions.details.txt")));
            argFile.Add(new KeyValuePair<string, string>("fixed-cn-region-calls-file", Path.Combine(workflow.OutputPath, "CNData", "AxiomCNVMix.cnregioncalls.txt")));
            argFile.Add(new KeyValuePair<string, string>("samplenamelookup-file", Path.Combine(workflow.OutputPath, "QC", "SampleNameLookup.txt")));
            // Without QC output, the utility gets the batch folder and its AxiomAnalysisSuiteData
            // data directory instead.
            if (!_writeQc)
            {
                argFile.Add(new KeyValuePair<string, string>("batch-folder", workflow.OutputPath));
                argFile.Add(new KeyValuePair<string, string>("batch-folder-data-dir", "AxiomAnalysisSuiteData"));
            }
            return argFile;
        }
        /// <summary>
        /// Only a bare file name is placed under libPath; for example, regions.xml with C:\lib
        /// becomes C:\lib\regions.xml.
        /// </summary>
        public static string AppendLibraryPathIfRequired(string orgFname, string libPath)
        {
            if (string.IsNullOrEmpty(Path.GetDirectoryName(orgFname)))
            {
                return Path.Combine(libPath, orgFname);
            }
            return orgFname;
        }
    }

    /// <summary>
    /// Carries the WriteQC flag; RefCheckStep passes
    /// context.FixedRegionPerformanceMetricsSettings.WriteQC to the sub-step constructor.
    /// </summary>
    public class FixedRegionPerformanceMetricsSettings
    {
        public bool WriteQC { get; set; }
    }
}
