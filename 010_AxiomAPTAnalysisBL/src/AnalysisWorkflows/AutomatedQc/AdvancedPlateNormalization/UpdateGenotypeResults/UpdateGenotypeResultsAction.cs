/*
 * Merges the plate-normalized recalls back into the original AxiomGT1 genotype results by running
 * the Ps_Update tool, but only when PlateNorm\SNPolisher\Recommended.ps exists. When that file is
 * missing, it logs that the originals are unchanged and sets SkipToStepF, which this action and
 * the ps-metrics/classification action test in order to return at once. The tool's parameters pair
 * the main results in OutputPath with the supplemental PlateNorm results and their metrics files,
 * and any failure terminates the request.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using DataAccess;
using AGATHA.Pipeline;
using AxiomAPTAnalysisBL.AnalysisWorkflows.AutomatedQc;
using AxiomAPTAnalysisBL.Properties;

namespace AxiomAPTAnalysisBL.AnalysisWorkflows.AutomatedQc.AdvancedPlateNormalization.UpdateGenotypeResults
{
    public class UpdateGenotypeResultsAction : AutomatedQcPipelineAction
    {
        public override string Name => "update original genotype results";

        public UpdateGenotypeResultsAction(IWorkflowInfo workflow, double stepWeight) : base(workflow, stepWeight)
        {
        }

        public override void Execute(IAutomatedQcContext request)
        {
            try
            {
                // An earlier action has already decided there is nothing to merge; the finally
                // block still reports full progress.
                if (request.SkipToStepF)
                {
                    return;
                }

                var workflow = request.Workflow;

                // For Human Array Workflow: Remove AxiomGT1.summary.txt and AxiomGT1.summary.a5 in OutputPath if ReduceGenotypingBatchSize is true 
                if (request.Workflow.ReduceGenotypingBatchSize)
                {
                    // File.Delete raises no error when the file is absent, so either summary may
                    // be missing, but it does throw if OutputPath itself does not exist.
                    File.Delete(Path.Combine(workflow.OutputPath, "AxiomGT1.summary.a5"));
                    File.Delete(Path.Combine(workflow.OutputPath, "AxiomGT1.summary.txt"));
                }

                // the file does not exist if Ps_Classification found nothing to re-genotype,
                // in which case the there is nothing to do and we also skip the next step
                if (!File.Exists(Path.Combine(workflow.OutputPath, "PlateNorm", "SNPolisher", "Recommended.ps")))
                {
                    JobOrderHelper.LogToFile("No plate-normalized results are merged into final genotypes: original genotype results are unchanged.");
                    // Setting the flag makes later actions that test SkipToStepF return without
                    // doing any work.
                    request.SkipToStepF = true;
                    return;
                }

                // Run Ps_Update to create or update the original genotype results (e.g. AxiomGT1) with the recalled calls improved by plate normalization
                if (!RunPsUpdateAlgorithm(request))
                {
                    // The request is terminated when the job order cannot be written or when the
                    // tool's status is anything other than Success.
                    request.Terminate("Error running " + Name);
                    return;
                }
            }
            finally
            {
                // Runs on every exit path, including the skip and any exception.
                SetProgress(1);
            }
        }

        /// <summary>
        /// Runs Ps_Update
        /// </summary>
        private bool RunPsUpdateAlgorithm(IAutomatedQcContext context)
        {
            var workflow = context.Workflow;

            var executionPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

            workflow.Message = "Running update original genotype results.";
            JobOrderHelper.LogToFile(workflow.Message);

            var mJobOrderFile = Path.Combine(workflow.OutputPath, "Temp", "Ps_Update.APT2Input");
            var mLogFile = Path.Combine(workflow.OutputPath, @"Logs\Ps_Update.log");

            // Get parameters from ReadAnalysisConfigurationPsUpdate()
            var setupValues = ReadAnalysisConfigurationPsUpdate(workflow);

            if (!JobOrderHelper.CreateInputXmlFile(workflow, mJobOrderFile, setupValues, Path.Combine(executionPath, Resources.Ps_UpdateExe)))
            {
                JobOrderHelper.LogToFile("Error - " + workflow.Message);
                return false;
            }

            // Run APT
            var apt2Executer = new ExecuteAPT2Analysis { CurWorkflowStep = InterpretWorkflowProgress.WorkflowStepEnum.copynumber_ref_file };
            var status = apt2Executer.RunAnalysis(workflow, mJobOrderFile, mLogFile, ProcessAptProgress);

            return status == ExecutionStatus.Success;
        }

        /// <summary>
        /// Builds the Ps_Update parameters from the workflow paths.
        /// </summary>
        private List<KeyValuePair<string, string>> ReadAnalysisConfigurationPsUpdate(IWorkflowInfo workflow)
        {

            var parameterList = new List<KeyValuePair<string, string>>();

            // special-snps
            var specialSnpsFile = Path.Combine(workflow.LibraryPath, workflow.ChipType + ".specialSNPs");
            // When the chip has no .specialSNPs file, special-snps is simply left out; unlike the
            // ps-metrics step, no warning is set.
            if (File.Exists(specialSnpsFile))
            {
                parameterList.AddParam("special-snps", specialSnpsFile);
            }

            // The main-* keys describe the original AxiomGT1 results in OutputPath, with metrics
            // in OutputPath\SNPolisher. The supplemental-* keys point at the PlateNorm results and
            // the metrics file given to ps-metrics. probeset-ids passes Recommended.ps, whose
            // existence Execute checks before this runs.
            parameterList.AddParam("main-gt-dir", workflow.OutputPath);
            parameterList.AddParam("main-analysis-name", "AxiomGT1");
            parameterList.AddParam("main-metrics-file", Path.Combine(workflow.OutputPath, @"SNPolisher\PSMetrics Results.txt"));
            parameterList.AddParam("supplemental-gt-dir", Path.Combine(workflow.OutputPath, @"PlateNorm"));
            parameterList.AddParam("supplemental-analysis-name", "PlateNorm");
            parameterList.AddParam("supplemental-metrics-file", Path.Combine(workflow.OutputPath, @"PlateNorm\SNPolisher\PSMetrics Results.txt"));
            parameterList.AddParam("probeset-ids", Path.Combine(workflow.OutputPath, @"PlateNorm\SNPolisher\Recommended.ps"));
            parameterList.AddParam("full-backup", "false");

            return parameterList;
        }
    }
}
