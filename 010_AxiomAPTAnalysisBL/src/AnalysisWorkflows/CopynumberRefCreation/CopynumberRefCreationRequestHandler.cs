/*
 * Runs the wrapped pipeline action on a copy-number reference request and turns any exception it
 * throws into termination of that request plus a log entry, so a failing step stops the workflow
 * instead of propagating.
 */
using System;
using AGATHA.Pipeline;

namespace AxiomAPTAnalysisBL.AnalysisWorkflows.CopynumberRefCreation
{
    public sealed class CopynumberRefCreationRequestHandler : RequestHandler<ICopynumberRefCreationContext>
    {
        public CopynumberRefCreationRequestHandler(IPipelineAction<ICopynumberRefCreationContext> action)
            : base(action)
        {
        }

        public override void HandleRequest(ICopynumberRefCreationContext request)
        {
            try
            {
                Action.Execute(request);
            }
            catch (CNRefCreationWorkflowException ex)
            {
                // Workflow-specific failures log at debug level, using the inner exception's stack
                // trace when present; any other exception logs as an error with its own trace.
                request.Terminate(Action.Name + " Error. " + ex.Message);
                request.WorkflowLogDebug(Action.Name + " Error: " + ex.Message + "\n" + (ex.InternalException != null ? ex.InternalException.StackTrace : ex.StackTrace));
            }
            catch (Exception ex)
            {
                request.Terminate(Action.Name + " Error. " + ex.Message);
                request.WorkflowLogError(Action.Name + " Error: " + ex.Message + "\n" + ex.StackTrace);
            }
        }
    }
}
