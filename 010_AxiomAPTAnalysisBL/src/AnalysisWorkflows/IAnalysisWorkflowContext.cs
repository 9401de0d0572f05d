/*
 * Base workflow context: workflow info plus its analysis result, extending IContext.
 */
using AGATHA.Pipeline;
using DataAccess;

namespace AxiomAPTAnalysisBL.AnalysisWorkflows
{
    public interface IAnalysisWorkflowContext : IContext
    {
        IWorkflowInfo Workflow { get; }
        DataAccess.Services.IAnalysisResult AnalysisResult { get; }
    }
}
