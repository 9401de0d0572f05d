/*
 * Runs the APT executable named in a job order file through SocketInterop and maps the outcome to
 * an ExecutionStatus. RunAnalysis stores the workflow in a field before the run, because the
 * callbacks passed to Analyze read it to check for cancellation, record fatal messages and advance
 * workflow.Progress. SetProgressCount and StepProgress share ProgressCount and CurCount between
 * calls. The elapsed time is logged once the try block is entered, whatever its outcome.
 */
#region

using Zensaro.AnalysisInterop.MessageCallBackInterop;
using Zensaro.AnalysisInterop.ProgressCallBackInterop;
using Zensaro.AnalysisInterop.SocketEngineInterop;
using AxiomAPTAnalysisBL.Properties;
using DataAccess;
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;

#endregion

namespace AxiomAPTAnalysisBL
{
    /// <summary>
    ///     Execute SNP Batch Algorithm using SocketInterop.dll
    /// </summary>
    internal class ExecuteAPT1AnalysisUsingSocketInterop
    {
        private IWorkflowInfo workflow;
        private ExecutionStatus result;
        /// <summary>
        /// Set by AddMessage when a fatal message has already been stored in workflow.Message, so
        /// the catch block does not overwrite it.
        /// </summary>
        private bool fatalError;
        private int ProgressCount;
        private int CurCount;

        public ExecutionStatus RunAnalysis(IWorkflowInfo workflowIn, string jobOrderFile, string aptLogFilePath)
        {
            fatalError = false;
            workflow = workflowIn;
            Stopwatch stopWatch = Stopwatch.StartNew();
            bool success = false;
            if (workflow.IsCancelling)
            {
                return ExecutionStatus.CanceledByUser;
            }
            string aptExeName = JobOrderHelper.ReadAptExecutableName(jobOrderFile);
            try
            {
                // A missing executable skips the run and leaves success false, which yields
                // Failed.
                if (File.Exists(aptExeName))
                {
                    success = new SocketInterop().Analyze(jobOrderFile, aptLogFilePath, new AddStatusMessage(AddMessage), new SetProgressCount(SetProgressCount), new StepProgress(StepProgress), new TerminateProgress(TerminateProgress));
                    if (workflow.IsCancelling)
                        return ExecutionStatus.CanceledByUser;
                }

                if (!success)
                {
                    // result is reassigned here from Analyze's return value, replacing any status
                    // that a callback set during the run.
                    result=  ExecutionStatus.Failed;
                }
                else
                {
                    result= ExecutionStatus.Success;
                }
            }
            catch (Exception ex)
            {
                if (!fatalError)
                {
                    workflow.Message = ex.Message;
                }
                result = ExecutionStatus.Failed;
            }
            finally
            {

                try
                {
                    TimeSpan t = stopWatch.Elapsed;
                    // Formats the elapsed time with literal unit letters, so 1 day, 2 hours, 3
                    // minutes and 4 seconds logs as 1d:2h:3m:4s.
                    string answer = t.ToString(@"d\d\:h\h\:m\m\:s\s");
                    JobOrderHelper.LogToFile("###Execution Time " + Path.GetFileNameWithoutExtension(aptExeName) + " " + answer);
                }
                catch { }

            }
            return result;
        }

        private bool AddMessage(string message)
        {
            // On cancellation, waits three seconds and then returns false to the caller of the
            // delegate.
            if (workflow.IsCancelling)
            {
                result = ExecutionStatus.CanceledByUser;
                Thread.Sleep(3000);
                return false;
            }

            // Messages that mention progress are never treated as fatal, even if they contain the
            // fatal-error text.
            if (!message.Contains("progress") && !message.Contains("Progress"))
            {
                if (message.Contains(Resources.APTFatalError))
                {
                    workflow.Message = message;
                    result = ExecutionStatus.Failed;
                    fatalError = true;
                    JobOrderHelper.LogToFile("--Algorithm ERROR " + message);
                    JobOrderHelper.LogToAxiomWorkflowLogFile("--Algorithm ERROR " + message);
                    return false;
                }
            }
            return true;

        }

        private void SetProgressCount(int count, string message)
        {
            ProgressCount = count;
            // Each new count restarts the step counter at zero.
            CurCount = 0;
        }

        private bool StepProgress()
        {
            if (ProgressCount != 0)
            {
                // CurCount++ / ProgressCount is integer division. With ProgressCount 10, calls at
                // CurCount 0 to 9 add nothing and the call at CurCount 10 adds 0.1. The total is
                // capped at 1.0.
                workflow.Progress += ((CurCount++ / ProgressCount) * 0.1);
                if (workflow.Progress > 1.0)
                {
                    workflow.Progress = 1.0;
                }
            }
            return true;
        }
        private void TerminateProgress()
        {
        }
    }
}
