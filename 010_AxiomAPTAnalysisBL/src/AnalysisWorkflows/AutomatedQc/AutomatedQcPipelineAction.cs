/*
 * Binds the pipeline action base to the QC context for automated QC steps, passing the workflow,
 * step weight and progress callback through unchanged.
 */
using System;
using DataAccess;
using AGATHA.Pipeline;

namespace AxiomAPTAnalysisBL.AnalysisWorkflows.AutomatedQc
{
    public abstract class AutomatedQcPipelineAction : PipelineActionBase<IAutomatedQcContext>
    {
        protected AutomatedQcPipelineAction(IWorkflowInfo workflow, double stepWeight, Action<double> addProgress = null) : base(workflow, stepWeight, addProgress)
        {
        }
    }
}
