/*
 * Prepares a copy-number reference creation run as a pipeline action. It initializes the job-order
 * helper with the output path and fails early when the library folder is absent. It then makes
 * sure the output folder and the other required directories exist, and records the workflow
 * details in the analysis result and the log. Execute is virtual so that subclasses can add checks
 * after this sequence.
 */
using System.Diagnostics.CodeAnalysis;
using System.IO;
using AGATHA.Pipeline;
using DataAccess;

namespace AxiomAPTAnalysisBL.AnalysisWorkflows.CopynumberRefCreation.Initialization
{

    public class InitializationAction : IPipelineAction<ICopynumberRefCreationContext>
    {
        public string Name => "Initialize";
        [SuppressMessage("Microsoft.Naming", "CA1716:IdentifiersShouldNotMatchKeywords", MessageId = "out")]
        public virtual void Execute(ICopynumberRefCreationContext context)
        {
            JobOrderHelper.Init(context.Workflow.OutputPath);
            ThrowExceptionIfLibraryFileFolderNotExists(context.Workflow);
            //Create the output folder if it does not exist
            CreateOutputfolderIFNotExists(context.Workflow);
            WorkflowHelper.CreateRequiredDirectories(context.Workflow);
            AbstractAnalysisWorkflow.AddWorkflowInfoToSuitcase(context.Workflow, context.AnalysisResult);
            AbstractAnalysisWorkflow.AddWorkflowInfoToLog(context.Workflow);
        }

        private void ThrowExceptionIfLibraryFileFolderNotExists(IWorkflowInfo workflow)
        {
            if (!Directory.Exists(workflow.LibraryPath))
            {
               // The same resource text goes into the workflow's Message and into the thrown
               // exception.
               workflow.Message = Properties.Resources.LibraryFileMissing;
                throw new System.Exception(Properties.Resources.LibraryFileMissing);
            }
        }
        /// <summary>
        /// Directory.CreateDirectory also creates any missing parent folders of OutputPath.
        /// </summary>
        private void CreateOutputfolderIFNotExists(IWorkflowInfo workflow)
        {
            if (!Directory.Exists(workflow.OutputPath))
            {
                Directory.CreateDirectory(workflow.OutputPath);
            }
        }
    }
}
