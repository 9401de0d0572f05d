namespace AxiomAPTAnalysisBL.AnalysisWorkflows.AutomatedQc
{
    /// <summary>
    /// Context shared by the automated QC pipeline steps. SkipToStepF is set by the plate-normalize
    /// step and read by the later steps to skip their work.
    /// </summary>
    public interface IAutomatedQcContext : IAnalysisWorkflowContext
    {
        /// <summary>
        /// Read-only flag for plate normalization. None of the steps shown here read it.
        /// </summary>
        bool IsPlateNorm { get; }
        bool SkipToStepF { get; set; }
        string ApplicationDirectory { get; }

        void Terminate(string errorMsg = null, string[] analysisResultMessages = null);

        void WorkflowLogError(string errorMsg);
        void WorkflowLogDebug(string msg);

        // add a message to the message list in the final analysis-result
        void AddAnalysisResultMessage(params string[] msg);
    }
}
