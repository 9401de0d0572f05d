using AGATHA.Pipeline;
using DataAccess;
using DataAccess.Services;
using QCResultsInfo = AxiomAPTAnalysisBL.AnalysisWorkflows.CopynumberRefCreation.QC.QCResultsInfo;

namespace AxiomAPTAnalysisBL.AnalysisWorkflows.CopynumberRefCreation
{
    /// <summary>
    /// Context for the copy-number reference creation workflow. It adds QC results, settings taken
    /// from analysis-workflow.settings and the SOP, logging, and control of termination.
    /// </summary>
    public interface ICopynumberRefCreationContext : IAnalysisWorkflowContext, IContext
    {
        QCResultsInfo QCResultsInfo { get; set; }

        // from analysis-workflow.settings
        DataAccess.Configuration.CNRefCreationWorkflowSettings Settings { get; }
        AxiomAPTAnalysisBL.AnalysisWorkflows.CopynumberRefCreation.RefCheckStep.FixedRegionPerformanceMetricsSettings FixedRegionPerformanceMetricsSettings { get; }
        string WorkflowTypeName { get; }

        AxiomAPTAnalysisBL.AnalysisWorkflows.CopynumberRefCreation.SampleAndPlateIdentification.SampleAndPlateIdentificationSettings SampleAndPlateIdentificationSettings { get; }
        AxiomAPTAnalysisBL.AnalysisWorkflows.CopynumberRefCreation.FullRefCreation.FixRegionWaveCorrectionRefSettings FixRegionWaveCorrectionRefSettings { get; }

        // from the SOP
        DataAccess.Step GetAnalysisConfigStep();

        // support a direct termination of the ref creation workflow, similar to stop
        void Terminate(string errorMsg = null, string[] analysisResultMessages = null);
        /// <summary>
        /// Stop ends the workflow like Terminate, but takes only an optional message.
        /// </summary>
        void Stop(string msg = null);

        void SysLogWarn(string message);
        void SysLogError(string message);
        void SysLogInfo(string message);

        void WorkflowLogError(string errorMsg);
        void WorkflowLogDebug(string msg);

        // add a message to the message list in the final analysis-result
        void AddAnalysisResultMessage(params string[] msg);

        // get temporary reference file name
        string GetTempReferenceName();
        /// <summary>
        /// Counterpart to GetTempReferenceName, giving the final reference file name.
        /// </summary>
        string GetFullReferenceName();
    }
}
