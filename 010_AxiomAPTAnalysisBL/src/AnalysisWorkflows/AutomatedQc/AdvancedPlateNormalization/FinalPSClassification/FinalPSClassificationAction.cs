using DataAccess;
using System.IO;
using AxiomAPTAnalysisBL.Properties;

namespace AxiomAPTAnalysisBL.AnalysisWorkflows.AutomatedQc.AdvancedPlateNormalization.FinalPSClassification
{
    /// <summary>
    /// Pipeline step that backs up the .ps files, reruns the final ps-classification job order, and
    /// always regenerates the SNP QC summary afterwards.
    /// </summary>
    public class FinalPSClassificationAction : AutomatedQcPipelineAction
    {
        #region Overriden Methods
        public override string Name => "final ps-classification";

        public FinalPSClassificationAction(IWorkflowInfo workflow, double stepWeight)
            : base(workflow, stepWeight)
        {

        }

        /// <summary>
        /// Execute this pipeline step.
        /// </summary>
        /// <param name="request">workflow context object.</param>
        public override void Execute(IAutomatedQcContext request)
        {
            try
            {
                // Returning here still runs the finally block, so the SNP QC file is regenerated
                // even when the step is skipped.
                if (request.SkipToStepF) return;

                // Backups are taken before the classification overwrites the .ps files. Existing
                // .bak files are replaced.
                BackupPsClassificationFiles(request.Workflow);

                // Run Step 5:  Final ps-classification
                if (!RunFinalPsClassification(request))
                {
                    // abort workflow!
                    request.Terminate($"Error running {Name}");
                    // This logs the message after Terminate has run, so it records whatever
                    // message Terminate left on the workflow.
                    JobOrderHelper.LogToFile(request.Workflow.Message);
                }

            }
            finally
            {
                // The QC file is rebuilt on success, failure or skip, so it always matches the
                // current .ps outputs.
                RegenerateSNPQCFile(request);
                SetProgress(1);
            }
        }
        #endregion
        #region Misc methods
        /// <summary>
        /// Backup the *.ps files in the SNPolsiher folder
        /// these may be used in case the next plate normalization step fails, in which case the following
        /// will use the bak files instead to complete the workflow.
        /// </summary>
        /// <param name="workflow">WorkflowInfo object.</param>
        private void BackupPsClassificationFiles(IWorkflowInfo workflow)
        {
            // get list of *.ps
            var outputPath = Path.Combine(workflow.OutputPath, "SNPolisher");
            var files = Directory.EnumerateFiles(outputPath, "*.ps");
            foreach (var file in files)
            {
                File.Copy(file, file + ".bak", true);
            }
        }

        /// <summary>
        /// Run step 5: Final ps-classification.
        /// </summary>
        /// <param name="request">workflow context object.</param>
        /// <returns>True is successful, false if not successful</returns>
        private bool RunFinalPsClassification(IAutomatedQcContext request)
        {
            var workflow = request.Workflow;

            // Define job order files
            string run_PsClassificationStep_JobOrder = Path.Combine(workflow.OutputPath, @"Temp", "Ps_Classification.APT2Input");
            // No job order file is written here. The step expects Temp/Ps_Classification.APT2Input
            // to already exist.
            string run_PsClassificationStep_LogFile = Path.Combine(workflow.OutputPath, @"Logs", "Final_Ps_Classification.log");

            // Execute the ps-classification analysis.
            ExecuteAPT2Analysis executeAPTAnalysis = new ExecuteAPT2Analysis();
            executeAPTAnalysis.CurWorkflowStep = InterpretWorkflowProgress.WorkflowStepEnum.copynumber_ref_file;

            var result = executeAPTAnalysis.RunAnalysis(workflow, run_PsClassificationStep_JobOrder, run_PsClassificationStep_LogFile, ProcessAptProgress);
            return result == ExecutionStatus.Success;
        }

        /// <summary>
        /// Regenerate the snp QC file, do not rerun the entire polymorphic ps classifier.
        /// </summary>
        /// <param name="request">Workflow info.</param>
        private void RegenerateSNPQCFile(IAutomatedQcContext request)
        {
            var outputPath = Path.Combine(request.Workflow.OutputPath, "SNPolisher");
            // The old QC file is deleted first. If Ps.performance.txt is missing, no new file is
            // written, so none remains.
            System.IO.File.Delete(Path.Combine(outputPath, Properties.Resources.SNPQCFileName));

            var snpPosteriorsFileName = ConfigurationInfoHelper.ReadSnpPosteriorsOutputFileName(request.Workflow);
            var psMetricsFilePath = Path.Combine(request.Workflow.OutputPath, @"SNPolisher\PSMetrics Results.txt");
            if (File.Exists(System.IO.Path.Combine(outputPath, Properties.Resources.PsperformanceTxtFile)))
            {
                AutomatedQCWorkflow.CreateSNPQCSummaryFile(outputPath, snpPosteriorsFileName, psMetricsFilePath);
            }
        }

        #endregion
    }
}
