/*
 * Finishes an automated QC run. It computes the filtered call rate for the workflow's samples,
 * optimizes the analysis result, and marks the workflow successful unless the step was built with
 * setSuccess false. Progress is set to complete in the finally block, so the step reports done
 * even when one of these calls throws.
 */
using AxiomAPTAnalysisBL.AnalysisWorkflows.AutomatedQc;
using DataAccess;
using AGATHA.Pipeline;

namespace AxiomAPTAnalysisBL.AnalysisWorkflows.AutomatedQc
{
    class AutomatedQCFinishStep : AutomatedQcPipelineAction
    {
        private bool _setSuccess = true;
        public AutomatedQCFinishStep(IWorkflowInfo workflow, double stepWeight, bool setSuccess = true) : base(workflow, stepWeight, null)
        {
            _setSuccess = setSuccess;
        }

        public override string Name
        {
            get { return "AutomatedQCFinishStep"; }
        }

        public override void Execute(IAutomatedQcContext context)
        {
            try
            {
                context.Workflow.Message = "Calculating the filtered call rate...";
                AnalysisWorkflow.calculateFilteredCR(context.Workflow, context.AnalysisResult, context.Workflow.GetSampleInfos());
                JobOrderHelper.LogToFile("Bef Optimize logic ");
                context.AnalysisResult.Optimize();
                JobOrderHelper.LogToFile("After Optimize logic ");
                // With setSuccess false, the status is left as the earlier steps set it.
                if (_setSuccess)
                {
                    context.Workflow.Status = WorkflowStatus.Success;
                }
            }
            finally
            {
                SetProgress(1);
            }
        }
    }

}
