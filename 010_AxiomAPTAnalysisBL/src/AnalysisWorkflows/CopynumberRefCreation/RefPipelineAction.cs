/*
 * Base for copy-number reference pipeline steps, fixing the context type to
 * ICopynumberRefCreationContext. Leaving addProgress null makes progress go straight to the
 * workflow.
 */
using System;
using AGATHA.Pipeline;
using AGATHA_Library;
using DataAccess;

namespace AxiomAPTAnalysisBL.AnalysisWorkflows.CopynumberRefCreation
{
    public abstract class RefPipelineAction : PipelineActionBase<ICopynumberRefCreationContext>
    {
        protected RefPipelineAction(IWorkflowInfo workflow, double stepWeight, Action<double> addProgress = null) : base(workflow, stepWeight, addProgress)
        {
        }
    }
}
