/*
 * Runs the copy-number mix APT2 analysis on the cel files that passed QC, and can reject the
 * reference when too few samples pass CN QC. Execute checks that the executable exists, builds an
 * argument list from the ref_check step of the analysis configuration and from the threshold
 * settings, writes it into an APT2 input XML and runs the analysis. When the check is enabled, it
 * then reads the CN report in CNData to compute the pass rate. The summary and report file names
 * come from the caller. A missing executable throws, while the other failures end the run through
 * context.Terminate.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using AGATHA.Pipeline;
using DataAccess;
using DataAccess.Interfaces;

namespace AxiomAPTAnalysisBL.AnalysisWorkflows.CopynumberRefCreation.RefCheckStep
{
    public class CopynumberRefCheckSubStep : RefPipelineAction
    {
        /// <summary>
        /// Cel files given to the run. Its count is the denominator of the CN QC pass rate, so it
        /// must not be empty when _checkMinCnqcPassRate is set.
        /// </summary>
        private readonly List<string> _curCelsList;
        /// <summary>
        /// Report and A5 summary paths are combined with OutputPath. Path.Combine returns a rooted
        /// second part unchanged, so full paths pass through as given.
        /// </summary>
        private readonly string _psSummarisationReportFile;
        private string _snpSummaryA5;
        private string _refFileName;
        private bool _checkMinCnqcPassRate;
        /// <summary>
        /// Sub-folder of OutputPath that APT gets as out-dir and from which ProcessCNReport reads
        /// AxiomCNVMix.report.txt.
        /// </summary>
        private const string REF_CHECK_FOLDER = "CNData";


        public CopynumberRefCheckSubStep(List<string> curCelsList,
                                         string psSummarisationReportFile,
                                         string snpSummaryA5, 
                                         string refFileName,
                                         bool checkMinCnqcPassRate, IWorkflowInfo workflow, double stepWeight, Action<double> addProgress) : base(workflow, stepWeight, addProgress)
        {
            _checkMinCnqcPassRate = checkMinCnqcPassRate;
            _refFileName = refFileName;
            _curCelsList = curCelsList;
            _psSummarisationReportFile = psSummarisationReportFile;
            _snpSummaryA5 = snpSummaryA5;
        }

        public override string Name => "Copynumber ref check";

        public override void Execute(ICopynumberRefCreationContext context)
        {
            // Message is set before throwing, so it carries the missing-executables resource text
            // followed by the executable name.
            if (!JobOrderHelper.CheckFileExistence(Path.Combine(JobOrderHelper.GetExePath(), Properties.Resources.AptCopyNumberCnvMixExe)))
            {
                _workflow.Message =
                Properties.Resources.APT_ExesMissing + " " +
                Properties.Resources.AptCopyNumberCnvMixExe;
                throw new Exception("The file(s) \"" + Properties.Resources.AptCopyNumberCnvMixExe + "\" do not exist.");
            }

            var aptInputXMLPath = Path.Combine(_workflow.OutputPath, "Temp\\RefCheckCnvMix.APT2Input");
            var aptAlgLog = Path.Combine(_workflow.OutputPath, "Logs\\RefCheckCopynumberMixAnalysis.log");
            List<KeyValuePair<string, string>> argFile = ReadAnalysisConfigurationInformationRefCheck(_workflow);
            // The list is empty only when the configuration has no ref_check step, because
            // otherwise temp-dir is always added first.
            if (argFile.Count <= 0)
            {
                _workflow.Message = Properties.Resources.LibraryFileMissing;
                context.Terminate(); return;
            }
            var cnRefcheckDir = Path.Combine(_workflow.OutputPath, REF_CHECK_FOLDER);
            var exePath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            // APT is pointed at this folder through out-dir, so it is created before the input XML
            // is written and the analysis runs.
            if (!Directory.Exists(cnRefcheckDir))
            {
                Directory.CreateDirectory(cnRefcheckDir);
            }

            if (!JobOrderHelper.CreateInputXmlFile(_workflow, aptInputXMLPath, argFile, Path.Combine(exePath, Properties.Resources.AptCopyNumberCnvMixExe)))
            {
                context.Terminate(Properties.Resources.LibraryFileMissing); return;
            }

            var execAptAlg = new ExecuteAPT2Analysis { CurWorkflowStep = InterpretWorkflowProgress.WorkflowStepEnum.CopyNumber };
            _workflow.Message = "Calling copy number  ...... ";
            // Any status other than Success ends the run here, before the QC report is read.
            if (ExecutionStatus.Success != execAptAlg.RunAnalysis(_workflow, aptInputXMLPath, aptAlgLog, ProcessAptProgress))
            {
                context.Terminate("Check reference failed on copynumber step."); return;
            }

            // The pass rate is the share of input cels reported as passing, in percent. For
            // example, 45 passing of 50 cels gives 45/50*100 = 90, which is below a
            // MinCnqcPassRate of 95, so the run is stopped. The float cast keeps 45/50 from
            // truncating to 0.
            if (_checkMinCnqcPassRate)
            {
                bool cnFailsQc = (float) ProcessCNReport().Count/_curCelsList.Count*100 <
                                 context.Settings.MinCnqcPassRate;

                if (cnFailsQc)
                {
                    // The percentage in the message is the configured minimum, not the measured
                    // rate.
                    context.Stop(String.Format("CN Reference FAILS QC. Fewer than {0}% of tested samples pass CN QC.",
                        context.Settings.MinCnqcPassRate));
                }

            }

            // Progress is also set to 1.0 after a QC stop, because Stop is not followed by a
            // return.
            SetProgress(1.0);
        }

        /// <summary>
        /// Returns the IDs of report rows whose "CN passes QC" column reads yes in any letter case.
        /// The report path is fixed, so it can only be read after the APT run has written it.
        /// </summary>
        private List<string> ProcessCNReport()
        {
            var result = new List<string>();
            using (var reader = DataAccess.Bootstrapper.Resolve<ICNReportTextTableReader>())
            {
                reader.Initialize(new FileStream(_workflow.OutputPath + "\\CNData\\AxiomCNVMix.report.txt",
                    FileMode.Open, FileAccess.Read));

                var passesQcIndex = -1;
                // If more than one column has this name, the last one found wins.
                foreach (var col in reader.Columns)
                {
                    if (col.Name == "CN passes QC")
                    {
                        passesQcIndex = col.ColumnIndex;
                    }
                }

                int count = 0;
                var curcelsList = new List<String>();

                while (reader.MoveNext())
                {
                    count++;
                    string curCelName = reader.Current.ID;
                    // Lower-casing makes YES, Yes and yes all count as passing. Any other value
                    // excludes the row.
                    var cnPassesQc = ((string) reader.Current.ColumnValues[passesQcIndex]).ToLower();
                    if (cnPassesQc == "yes")
                    {
                        curcelsList.Add(curCelName);
                    }
                }

                result = curcelsList;
            }

            return result;
        }

        /// <summary>
        /// Builds the key/value arguments for the APT2 input XML. It returns an empty list when
        /// there is no ref_check step. Otherwise the list starts with temp-dir, then arg-file when
        /// cn-arg-file is configured, then the fixed path arguments and any thresholds that were
        /// found.
        /// </summary>
        public List<KeyValuePair<string, string>> ReadAnalysisConfigurationInformationRefCheck(IWorkflowInfo workflow)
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
            argFile.Add(new KeyValuePair<string, string>("temp-dir", aptTempDir));
            // When AnalysisFiles is non-null this is the same list, so the Remove below changes
            // the step's own file list rather than a copy.
            List<AnalysisFile> attributeList = refCheck.AnalysisFiles ?? new List<AnalysisFile>();

            const string cnArgFile = "cn-arg-file";
            AnalysisFile aFile = attributeList.FirstOrDefault(a => a.Name.Equals(cnArgFile, StringComparison.OrdinalIgnoreCase));
            if (aFile != null)
            {
                // APT gets a copy of the arg file made in Temp: for example, cn.xml is copied to
                // OutputPath\Temp\ChangedSCcn.xml, and that path becomes arg-file.
                var argFileName = AppendLibraryPathIfRequired(aFile.FileName, workflow.LibraryPath);
                var fileName = Path.Combine(tempDir, "ChangedSC" + Path.GetFileName(aFile.FileName));
                JobOrderHelper.CopyLibXml(argFileName, fileName);
                argFile.Add(new KeyValuePair<string, string>("arg-file", fileName));
                attributeList.Remove(aFile);
            }

            float? mapdMax = null;
            float? wavenessMax = null;
            float? mapdcMax = null;
            float? wavenessScMax = null;
            const string mapdMaxString = "mapd-max";
            const string wavinessMaxString = "waviness-sd-max";
            const string mapdcMaxString = "mapdc-max";
            const string wavinessScMaxString = "waviness-sdc-max";
            
            // Each threshold is optional. Only values for which GetThresholdVal returns true are
            // stored, and only stored values become arguments, so a missing threshold is left out
            // rather than written as zero.
            var thresholds = ConfigurationInfoHelper.ReadThresholdConfigurationInformationCopynumberDiscovery(workflow);
            Threshold maxMapd;
            if (WorkflowHelper.GetThresholdVal(mapdMaxString, thresholds, out maxMapd, out float mapdMaxVal))
            {
                mapdMax = mapdMaxVal;
            }

            Threshold maxWaviness;
            if (WorkflowHelper.GetThresholdVal(wavinessMaxString, thresholds, out maxWaviness, out float wavinessMaxVal))
            {
                wavenessMax = wavinessMaxVal;
            }

            Threshold maxMapdc;
            if (WorkflowHelper.GetThresholdVal(mapdcMaxString, thresholds, out maxMapdc, out float mapdcMaxVal))
            {
                mapdcMax = mapdcMaxVal;
            }

            Threshold maxWavinessSc;
            if (WorkflowHelper.GetThresholdVal(wavinessScMaxString, thresholds, out maxWavinessSc, out float wavinessScMaxVal))
            {
                wavenessScMax = wavinessScMaxVal;
            }

            argFile.Add(new KeyValuePair<string, string>("analysis-files-path", workflow.LibraryPath));
            argFile.Add(new KeyValuePair<string, string>("out-dir", Path.Combine(workflow.OutputPath, REF_CHECK_FOLDER)));
            // Relative names resolve under OutputPath, while rooted paths are used unchanged by
            // Path.Combine.
            argFile.Add(new KeyValuePair<string, string>("summary-file", Path.Combine(workflow.OutputPath, _snpSummaryA5)));
            argFile.Add(new KeyValuePair<string, string>("report-file", Path.Combine(workflow.OutputPath, _psSummarisationReportFile)));
            // A reference name that already has a directory, as RefCheckStep passes, is kept. A
            // bare file name is placed under LibraryPath.
            argFile.Add(new KeyValuePair<string, string>("reference-file", AppendLibraryPathIfRequired(_refFileName, workflow.LibraryPath)));
            if (mapdMax != null)
            {
                // ToString uses the invariant culture, so a value such as 0.35 is written as
                // "0.35" on any locale.
                argFile.Add(new KeyValuePair<string, string>("mapd-max", mapdMax.Value.ToString(CultureInfo.InvariantCulture)));
            }
            if (wavenessMax != null) 
            {
                argFile.Add(new KeyValuePair<string, string>("waviness-sd-max", wavenessMax.Value.ToString(CultureInfo.InvariantCulture)));
            }
            if (mapdcMax != null)
            {
                argFile.Add(new KeyValuePair<string, string>("mapdc-max", mapdcMax.Value.ToString(CultureInfo.InvariantCulture)));
            }
            if (wavenessScMax != null)
            {
                argFile.Add(new KeyValuePair<string, string>("waviness-sdc-max", wavenessScMax.Value.ToString(CultureInfo.InvariantCulture)));
            }

            return argFile;
        }
        /// <summary>
        /// Prefixes libPath only when the name has no directory part. With libPath C:\lib, cn.xml
        /// becomes C:\lib\cn.xml, while sub\cn.xml and D:\x\cn.xml are returned unchanged.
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
}
