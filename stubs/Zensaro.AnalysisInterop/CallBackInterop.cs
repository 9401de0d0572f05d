// Stand-in for the callback delegates of the analysis-engine interop library
// (Zensaro.AnalysisInterop), which cannot be had. Only the delegates the workflows pass are here;
// their shapes follow the method groups that AGATHA hands to the engine. Each group is a namespace,
// as the workflows import it (using Zensaro.AnalysisInterop.MessageCallBackInterop;).

namespace Zensaro.AnalysisInterop.MessageCallBackInterop
{
    /// <summary>
    /// Receives a status line from the engine; returning false asks the engine to stop.
    /// </summary>
    public delegate bool AddStatusMessage(string message);
}

namespace Zensaro.AnalysisInterop.ProgressCallBackInterop
{
    /// <summary>
    /// Starts a phase of count steps, described by message.
    /// </summary>
    public delegate void SetProgressCount(int count, string message);

    /// <summary>
    /// One step of the current phase is done; returning false asks the engine to stop.
    /// </summary>
    public delegate bool StepProgress();

    /// <summary>
    /// The current phase has ended.
    /// </summary>
    public delegate void TerminateProgress();
}
