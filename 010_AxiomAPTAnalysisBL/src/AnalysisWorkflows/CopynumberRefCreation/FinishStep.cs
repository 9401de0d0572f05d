/*
 * Closes a copy-number reference run by marking the workflow complete. When disk cleanup is on, it
 * deletes the temporary reference model and, for workflows other than best practices, removes the
 * output files named in a settings list. It then prunes the CNRef folder down to a configured keep
 * list.
 */
using DataAccess;
using System;
using System.IO;

namespace AxiomAPTAnalysisBL.AnalysisWorkflows.CopynumberRefCreation
{
    internal class FinishStep : RefPipelineAction
    {
        /// <summary>
        /// A null progress callback makes the base class add progress straight to the workflow's
        /// Progress.
        /// </summary>
        public FinishStep(IWorkflowInfo workflow, double stepWeight)
            : base(workflow, stepWeight, null)
        {
        }

        public override string Name { get; }

        public override void Execute(ICopynumberRefCreationContext context)
        {
            context.Workflow.Status = WorkflowStatus.Complete;

            if (context.Workflow.Status == WorkflowStatus.Complete && context.Workflow.DiskCleanup)
            {
                if (File.Exists(context.GetTempReferenceName()))
                {
                    File.Delete(context.GetTempReferenceName());
                }

                // Best-practices runs skip the output-wide cleanup list, but the CNRef folder is
                // still pruned for every mode.
                if (!context.Workflow.WorkflowMode.WorkflowName.Equals(Constants.BEST_PRACTICES_COPYNUMBER_REF_CREATION_STEP_NAME, StringComparison.OrdinalIgnoreCase))
                {
                    JobOrderHelper.RemoveFilesByGivenCsvFileNames(_workflow.OutputPath,
                        Properties.Settings.Default.ReferenceCleanupFiles);
                }

                JobOrderHelper.CleanFolderExceptByCsvNames(Path.Combine(_workflow.OutputPath, Constants.REF_FOLDER), Properties.Settings.Default.ReferenceCNRefKeepFiles);
            }
        }
    }
}
