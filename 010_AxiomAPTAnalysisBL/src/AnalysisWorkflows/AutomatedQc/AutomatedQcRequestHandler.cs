/*
 * Runs one wrapped automated QC action and turns any exception it throws into a terminated
 * context, so a failing step ends the workflow instead of propagating the exception.
 */
using AGATHA.Pipeline;
using AxiomAPTAnalysisBL.AnalysisWorkflows.AutomatedQc;
using System.Diagnostics;

namespace AxiomAPTAnalysisBL.AnalysisWorkflows.AutomatedQc
{

    class AutomatedQcRequestHandler : RequestHandler<IAutomatedQcContext>
    {
        public AutomatedQcRequestHandler(IPipelineAction<IAutomatedQcContext> action) : base(action)
        {
        }

        public override void HandleRequest(IAutomatedQcContext request)
        {
            try
            {
                Action.Execute(request);
            }
            catch (System.Exception ex)
            {
                // The short message goes to the workflow; the stack trace goes only to the error
                // log.
                request.Terminate(Action.Name + " Error. " + ex.Message, null);
                request.WorkflowLogError(Action.Name + " Error: " + ex.Message + "\n" + ex.StackTrace);
            }
        }
    }

}
