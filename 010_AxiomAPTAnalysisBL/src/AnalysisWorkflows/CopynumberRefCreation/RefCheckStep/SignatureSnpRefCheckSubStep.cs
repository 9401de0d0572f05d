/*
 * Runs probe-set summarisation with the APT2 probeset genotype executable on the given cel files.
 * Execute checks that the executable exists, builds arguments from the ref_check step's
 * ps-summarisation-arg-file entry, and writes a job order file together with a cel list in CNData.
 * It then runs the analysis and, only on success, publishes the summary A5 and report paths that
 * the copy-number sub-step reads. Failures after the executable check terminate the request and
 * leave both paths unset.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using AGATHA.Pipeline;
using DataAccess;

namespace AxiomAPTAnalysisBL.AnalysisWorkflows.CopynumberRefCreation.RefCheckStep
{
    public class SignatureSnpRefCheckSubStep : RefPipelineAction
    {
        private readonly List<string> _curCelsList;
        /// <summary>
        /// Both paths stay null until Execute completes the analysis, then hold full paths under
        /// OutputPath\CNData.
        /// </summary>
        public string PsSummarisationReportFile { get; private set; }
        public string PsSummarisationA5File { get; private set; }
        /// <summary>
        /// Cel list file written for the APT run, relative to OutputPath.
        /// </summary>
        private const string PS_SUMMARISATION_CELS = "CNData\\ProbeSetSummarisationCelList.txt";
        private const string REF_CHECK_FOLDER = "CNData";

        public SignatureSnpRefCheckSubStep(List<string> curCelsList, IWorkflowInfo workflow, double stepWeight, Action<double> addProgress)
            : base(workflow, stepWeight, addProgress)
        {
            _curCelsList = curCelsList;
        }

        public override string Name => "Signature snp ref check";

        public override void Execute(ICopynumberRefCreationContext request)
        {
            // A missing executable throws with its name in the workflow message; later failures
            // terminate the request instead.
            if (!JobOrderHelper.CheckFileExistence(Path.Combine(JobOrderHelper.GetExePath(), Properties.Resources.apt_probeset_genotypeAPT2Exe)))
            {
                _workflow.Message =
                    Properties.Resources.APT_ExesMissing + 
                    " " +
                    Properties.Resources.apt_probeset_genotypeAPT2Exe;

                throw new Exception("The file(s) \"" + Properties.Resources.apt_probeset_genotypeAPT2Exe + "\" do not exist.");
            }

            var exePath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            JobOrderHelper.LogToFile(_workflow.Message);
            //Probe set summarisation step
            var aptSummarizeXmlPath = Path.Combine(_workflow.OutputPath, "Temp\\RefCheckProbeSetSummarisationAnalysis.APT2Input");
            var aptSummarizeAlgLog = Path.Combine(_workflow.OutputPath, "Logs\\RefCheckProbeSetSummarisationAnalysis.log");
            var cnRefCheckDir = Path.Combine(_workflow.OutputPath, REF_CHECK_FOLDER);

            List<KeyValuePair<string, string>> argFileSumm = ReadAnalysisConfigurationInfoProbeSetSummarisation(_workflow, aptSummarizeAlgLog);
            // An empty list means either that there is no ref_check step or that the step has no
            // ps-summarisation-arg-file entry.
            if (argFileSumm.Count <= 0)
            {
                JobOrderHelper.LogToFile(_workflow.Message);
                request.Terminate(Properties.Resources.LibraryFileMissing); return;
            }
            //Create CELLIST file - CNData folder
            var psSummarisationCelList = Path.Combine(_workflow.OutputPath, PS_SUMMARISATION_CELS);
            // A false result ends the run without a specific termination reason.
            if (!JobOrderHelper.CreateApt2GenoTypeobOrderFile(_workflow, aptSummarizeXmlPath, argFileSumm, _curCelsList, Path.Combine(exePath, Properties.Resources.apt_probeset_genotypeAPT2Exe), cnRefCheckDir, aptSummarizeAlgLog, psSummarisationCelList))
            {
                JobOrderHelper.LogToFile(_workflow.Message);
                request.Terminate(); return;
            }

            var execAptAlg = new ExecuteAPT2Analysis();
            if (ExecutionStatus.Success == execAptAlg.RunAnalysis(_workflow, aptSummarizeXmlPath, aptSummarizeAlgLog, ProcessAptProgress))
            {
                _workflow.Message = "Completed ProbeSet Summarisation analysis...... ";
                JobOrderHelper.LogToFile(_workflow.Message);
            }
            else
            {
                // The current workflow message is logged, and the request is terminated without a
                // reason text.
                JobOrderHelper.LogToFile(_workflow.Message);
                request.Terminate(); return;
            }

            // These names are fixed, so they must match the files the summarisation run writes
            // into CNData.
            PsSummarisationA5File = Path.Combine(_workflow.OutputPath, "CNData\\ProbeSetSummarisation.summary.a5");
            PsSummarisationReportFile = Path.Combine(_workflow.OutputPath, "CNData\\ProbeSetSummarisation.report.txt");

            SetProgress(1.0);
        }
        /// <summary>
        /// Returns an empty list when ref_check or its ps-summarisation-arg-file entry is missing;
        /// the entry name is matched case-sensitively, unlike the step name. Otherwise the list
        /// holds temp-dir, an arg-file pointing at the library file itself rather than a Temp copy,
        /// and analysis-files-path, followed by any additional parameters from the
        /// ProbeSetSummarisationAdditionalParamsList setting.
        /// </summary>
        public static List<KeyValuePair<string, string>> ReadAnalysisConfigurationInfoProbeSetSummarisation(IWorkflowInfo workflow, string logFileAptAlg)
        {
            List<KeyValuePair<string, string>> argFile = new List<KeyValuePair<string, string>>();
            string argFileName = string.Empty;
            string aptTempDir = ConfigurationInfoHelper.GetAPTTempDir(workflow.OutputPath);
            const string refCheckStep = "ref_check";
            var refCheck = workflow.GetAnalysisConfig().Steps.FirstOrDefault(s => s.Name.Equals(refCheckStep, StringComparison.OrdinalIgnoreCase));
            if (refCheck == null)
            {
                return argFile;
            }
            var aFile = refCheck.AnalysisFiles.FirstOrDefault(f => f.Name == "ps-summarisation-arg-file");
            if (aFile == null)
            {
                return argFile;
            }
            //Add attributes to Argument file
            argFile.Add(new KeyValuePair<string, string>("temp-dir", aptTempDir));
            argFileName = ConfigurationInfoHelper.AppendLibraryPathIfRequired(aFile.FileName, workflow.LibraryPath);
            argFile.Add(new KeyValuePair<string, string>("arg-file", argFileName));
            argFile.Add(new KeyValuePair<string, string>("analysis-files-path", workflow.LibraryPath));
            ConfigurationInfoHelper.UseAdditionalParametersIfAny(Properties.Settings.Default.ProbeSetSummarisationAdditionalParamsList, argFile);  
            return argFile;
        }
    }
}
