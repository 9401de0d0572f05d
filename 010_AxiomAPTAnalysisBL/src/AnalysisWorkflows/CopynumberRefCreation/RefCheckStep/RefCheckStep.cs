/*
 * Runs the reference check on the cel files that passed QC as three sub-steps in a fixed order:
 * probe-set summarisation, copy-number analysis against the custom reference, and fixed-region
 * performance metrics. The copy-number step uses the file paths published by the summarisation
 * step, so the run returns as soon as the context is terminated. The three items of the weights
 * tuple give each sub-step's share of progress, in that order.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using AGATHA.Pipeline;
using DataAccess;

namespace AxiomAPTAnalysisBL.AnalysisWorkflows.CopynumberRefCreation.RefCheckStep
{
    public class RefCheckStep : RefPipelineAction
    {
        private readonly Tuple<double, double, double> _subStepsWeights;
        private List<string> _curCelsList;
        public const string REF_CHECK_STEP_NAME = "ref_check";
        private const string REF_FOLDER = "CNRef";
        private const string PASSED_CELS_FILE_NAME = "\\CNRef\\ref_check_cel_files.txt";
        const string APT2_LOG = "Logs\\APT2.log";

        public RefCheckStep(IWorkflowInfo workflow, double stepWeight, Tuple<double, double, double> subStepsWeights) : base(workflow, stepWeight, null)
        {
            _subStepsWeights = subStepsWeights;
        }

        public override string Name => "Reference check";

        public override void Execute(ICopynumberRefCreationContext context)
        {
            // Sub-steps report progress only when this step has a positive weight. With zero or a
            // negative weight they get a null callback.
            Action<double> addProgress = _stepWeight > 0 ? (AddProgress) : (Action<double>)null;
            string curCelsFile = Path.Combine(_workflow.OutputPath, "QC\\passed_QC_cel_files.txt");
            _curCelsList = ReadCelListWithHeader(curCelsFile);
            // An empty list ends the run before any APT call. It also keeps the copy-number
            // sub-step's pass-rate division from running on zero cels.
            if (_curCelsList.Count <= 0)
            {
                JobOrderHelper.LogToFile(Properties.Resources.ErrAllCelsFailed);
                AddMessage("Error running temp ref creation. Cel list is empty");
                context.Terminate(Properties.Resources.ErrAllCelsFailed); return;
            }
            var refCheckSnpSummarisation = new SignatureSnpRefCheckSubStep(_curCelsList, _workflow, _subStepsWeights.Item1, addProgress);
            refCheckSnpSummarisation.Execute(context);
            if (context.Terminated)
            {
                return;
            }

            var refFile = Path.Combine(_workflow.LibraryPath, "custom", _workflow.ReferenceName);
            // The summary and report paths are set by the first sub-step only after a successful
            // run, which the Terminated check above ensures. Passing true turns on the CN QC
            // pass-rate check.
            var refCheckCnVal = new CopynumberRefCheckSubStep(_curCelsList, refCheckSnpSummarisation.PsSummarisationReportFile, refCheckSnpSummarisation.PsSummarisationA5File, refFile, true, _workflow, _subStepsWeights.Item2, addProgress);
            refCheckCnVal.Execute(context);
            if (context.Terminated)
            {
                return;
            }
            //copy the APT2.log from Logs to the custom library folder
            var apt2File = Path.Combine(_workflow.OutputPath, APT2_LOG);
            if (File.Exists(apt2File))
            {
                // A log with this batch name already in the custom folder is overwritten.
                File.Copy(apt2File, Path.Combine(_workflow.LibraryPath, "custom", _workflow.BatchName + "_apt2.log"), true);
            }

            var cnMetrics = new FixedRegionPerformanceMetricsSubStep(_workflow, _subStepsWeights.Item3, context.FixedRegionPerformanceMetricsSettings.WriteQC, addProgress);
            cnMetrics.Execute(context);
            if (context.Terminated)
            {
                return;
            }

            SetProgress(1.0);
        }
    }
}
