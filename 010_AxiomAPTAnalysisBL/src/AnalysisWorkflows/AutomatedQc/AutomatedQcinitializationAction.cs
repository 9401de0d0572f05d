using DataAccess;
using AGATHA.Pipeline;

namespace AxiomAPTAnalysisBL.AnalysisWorkflows.AutomatedQc
{
    /// <summary>
    /// Serves as the first step of the workflow pipeline and does nothing.
    /// </summary>
    class AutomatedQcInitializationAction : IPipelineAction<IAutomatedQcContext>
    {
        public string Name
        {
            get { return "Initialize"; }
        }

        public void Execute(IAutomatedQcContext context)
        {
            //// Nothing to do here. The intent is to use this as an empty proxy for the workflow since no-op is not permitted as a step.
        }
    }
}
