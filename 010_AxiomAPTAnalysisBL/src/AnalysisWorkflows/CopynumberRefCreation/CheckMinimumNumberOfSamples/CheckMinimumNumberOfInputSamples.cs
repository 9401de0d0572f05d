/*
 * Reads the CEL list in CNRef\cn_ref_cel_files.txt under the output folder and terminates the
 * workflow when it holds fewer samples than the configured minimum, for example 4 listed files
 * against a minimum of 5.
 */
using DataAccess;

namespace AxiomAPTAnalysisBL.AnalysisWorkflows.CopynumberRefCreation.CheckMinimumNumberOfSamples
{
    class CheckMinimumNumberOfInputSamples : RefPipelineAction
    {
        public override string Name => "Check minimum input samples count";

        public CheckMinimumNumberOfInputSamples(IWorkflowInfo workflow, double stepWeight) : base(workflow, stepWeight, null)
        {
        }

        public override void Execute(ICopynumberRefCreationContext context)
        {
            var task_XmlPath = System.IO.Path.Combine(context.Workflow.OutputPath, @"CNRef", "cn_ref_cel_files.txt");
            var cels = ReadCelListWithHeader(task_XmlPath);
            if (cels.Count < context.Settings.MinPassedSamplesCount)
            {
                // The two named workflow types get the "No CN Reference can be made" wording;
                // every other type gets the "At least N samples are needed" wording.
                context.Terminate(context.WorkflowTypeName == "initial_copynumber_ref_creation"
                    || context.WorkflowTypeName == "best_practices_copynumber_ref_creation_step2"
                    ? string.Format("ERROR: No CN Reference can be made because there are fewer than {0} samples.", context.Settings.MinPassedSamplesCount)
                    : string.Format("ERROR. At least {0} samples are needed to make a copy number reference.", context.Settings.MinPassedSamplesCount), null);
            }
        }
    }
}
