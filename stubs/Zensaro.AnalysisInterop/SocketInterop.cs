// Stand-in for SocketInterop of the analysis-engine interop library (Zensaro.AnalysisInterop),
// which cannot be had. The socket engine it talks to is not available here, so Analyze reports
// that through the message callback and returns false (the run failed).

using System;
using System.IO;
using Zensaro.AnalysisInterop.MessageCallBackInterop;
using Zensaro.AnalysisInterop.ProgressCallBackInterop;

namespace Zensaro.AnalysisInterop.SocketEngineInterop
{
    /// <summary>
    /// Runs a job order through the socket analysis engine.
    /// </summary>
    public class SocketInterop
    {
        /// <summary>
        /// Message sent to the caller when the engine cannot be reached.
        /// </summary>
        public const string EngineUnavailableMessage = "The socket analysis engine is not available.";

        /// <summary>
        /// Runs the job order. Returns true when the engine completed it. The engine is not
        /// available in this build: the job order is checked, the reason is reported through
        /// addStatusMessage and written to the log file, and false is returned.
        /// </summary>
        public bool Analyze(string jobOrderFile, string aptLogFile, AddStatusMessage addStatusMessage,
                            SetProgressCount setProgressCount, StepProgress stepProgress, TerminateProgress terminateProgress)
        {
            string message = File.Exists(jobOrderFile)
                ? EngineUnavailableMessage
                : "Job order file '" + jobOrderFile + "' is missing.";
            addStatusMessage?.Invoke(message);
            if (!string.IsNullOrEmpty(aptLogFile))
            {
                try
                {
                    File.AppendAllText(aptLogFile, message + Environment.NewLine);
                }
                catch (IOException)
                {
                }
                catch (UnauthorizedAccessException)
                {
                }
            }
            terminateProgress?.Invoke();
            return false;
        }
    }
}
