/*
 * Holds the shared state for the best-practices copy-number reference run. This covers the
 * workflow, its analysis result, settings read from configuration, and fixed per-step option
 * objects that pipeline actions read through ICopynumberRefCreationContext. Terminate and Stop
 * both set Terminated and give the workflow a final status: failure unless already cancelled, or
 * completion with a warning. The log methods send text either to the workflow log files or to the
 * system logger. A small exception type that keeps its cause in its own property sits alongside.
 */
using System.Collections.Generic;
using System.Linq;
using AxiomAPTAnalysisBL.AnalysisWorkflows.CopynumberRefCreation.QC;
using DataAccess;
using DataAccess.Configuration;
using DataAccess.Services;
using System;
using System.IO;
using AxiomAPTAnalysisBL.AnalysisWorkflows.CopynumberRefCreation.RefCheckStep;
using AxiomAPTAnalysisBL.AnalysisWorkflows.CopynumberRefCreation.SampleAndPlateIdentification;
using AxiomAPTAnalysisBL.AnalysisWorkflows.CopynumberRefCreation.FullRefCreation;

namespace AxiomAPTAnalysisBL.AnalysisWorkflows.CopynumberRefCreation
{
    internal class BestPracticesCopynumberRefCreationContext : ICopynumberRefCreationContext
    {
        public bool Terminated { get; private set; }
        public IWorkflowInfo Workflow { get; }
        public IAnalysisResult AnalysisResult { get; }
        public QCResultsInfo QCResultsInfo { get; set; }
        public CNRefCreationWorkflowSettings Settings { get; }
        public FixedRegionPerformanceMetricsSettings FixedRegionPerformanceMetricsSettings { get; }
        public string WorkflowTypeName => Workflow.WorkflowMode.WorkflowName;
        public SampleAndPlateIdentificationSettings SampleAndPlateIdentificationSettings { get; }
        public FixRegionWaveCorrectionRefSettings FixRegionWaveCorrectionRefSettings { get; }

        private readonly ILoggingService _systemLoggingService;
        private readonly IConfigurationService _configurationService;

        public BestPracticesCopynumberRefCreationContext(IWorkflowInfo workflow, IAnalysisResult analysisResult, ILoggingService loggingService, IConfigurationService configurationService)
        {            
            _systemLoggingService = loggingService;
            _configurationService = configurationService;
            Workflow = workflow;
            AnalysisResult = analysisResult;
            // Settings come from configuration when the context is built, so the workflow's
            // configuration must be available at construction.
            Settings = _configurationService.GetWorkflowSettings(workflow).CNRefSettings;
            FixedRegionPerformanceMetricsSettings = new FixedRegionPerformanceMetricsSettings()
            {
                WriteQC = false,
            };

            // Best-practices mode is the reverse of the initial-creation context: the
            // matched-sample and matched-well rate checks are off, nothing is removed for
            // mismatched wells, every sample passes to the next step, and no fixed-region calls
            // file is written.
            SampleAndPlateIdentificationSettings = new SampleAndPlateIdentificationSettings()
            {
                ChkMatchedSamplesRate = false,
                ChkMatchedWellRate = false,
                RemoveSamplesWithMismatchWells = false,
                PassAllSamplesThruToNextStep = true,
                WriteFixedRegionsCallsFile = false
            };

            // The wave-correction step reads the ref normals file under the output CNRef folder,
            // e.g. <OutputPath>\CNRef\cnregion.ref_normals.txt, rather than the fixed-region calls
            // file the initial context uses.
            FixRegionWaveCorrectionRefSettings = new FixRegionWaveCorrectionRefSettings()
            {
                FixedCnRegionCallsFile = Path.Combine(workflow.OutputPath, Constants.REF_FOLDER, Constants.CN_REF_NORMALS)
            };
        }

        /// <summary>
        /// Returns the config step whose name equals the best-practices step name, ignoring case,
        /// or null when the analysis config has no such step.
        /// </summary>
        public Step GetAnalysisConfigStep()
        {
            return Workflow.GetAnalysisConfig().Steps.FirstOrDefault(s => s.Name.Equals(Constants.BEST_PRACTICES_COPYNUMBER_REF_CREATION_STEP_NAME, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// A cancelled run keeps its Cancelled status; anything else becomes Failed. Result
        /// messages come from analysisResultMessages when given, else from errorMsg alone, and with
        /// both null nothing is added. A blank but non-null errorMsg is still added as a result
        /// message but never reaches the workflow message or the logs.
        /// </summary>
        public void Terminate(string errorMsg, string[] analysisResultMessages)
        {
            Terminated = true;

            if (Workflow.Status != WorkflowStatus.Cancelled)
                Workflow.Status = WorkflowStatus.Failed;

            if (analysisResultMessages != null || errorMsg != null)
                AddAnalysisResultMessage(analysisResultMessages ?? new string[] {errorMsg});

            if (string.IsNullOrWhiteSpace(errorMsg))
                return;

            Workflow.Message = errorMsg;
            WorkflowLogError(errorMsg);
            WorkflowLogDebug(errorMsg);
        }

        /// <summary>
        /// Ends the run early as a success, with status set to Complete whatever it was before. A
        /// non-blank msg is recorded as a result message, as the workflow warning and in both logs,
        /// the error log included.
        /// </summary>
        public void Stop(string msg)
        {
            Terminated = true;
            Workflow.Status = WorkflowStatus.Complete;

            if (string.IsNullOrWhiteSpace(msg))
                return;

            AddAnalysisResultMessage(msg);
            Workflow.WorkflowWarning = msg;
            WorkflowLogError(msg);
            WorkflowLogDebug(msg);
        }

        public void AddAnalysisResultMessage(params string[] msg)
        {
            AnalysisResult.WorkflowMessages.AddRange(msg);
        }

        /// <summary>
        /// The temporary model sits in the library's custom folder and is named after the batch,
        /// e.g. batch B1 gives &lt;LibraryPath&gt;\custom\B1.cn_models. FinishStep deletes this
        /// path on disk cleanup.
        /// </summary>
        public string GetTempReferenceName()
        {
            return Path.Combine(Workflow.LibraryPath, "custom", Workflow.BatchName + ".cn_models");
        }

        public string GetFullReferenceName()
        {
            return Path.Combine(Workflow.LibraryPath, "custom", Workflow.ReferenceName);
        }

        public void WorkflowLogError(string errorMsg)
        {
            JobOrderHelper.LogToAxiomWorkflowLogFile(errorMsg);
        }

        public void WorkflowLogDebug(string msg)
        {
            JobOrderHelper.LogToFile(msg);
        }

        public void SysLogWarn(string message)
        {
            _systemLoggingService.Warning("Initial Copynumber Ref Creation: " + message);
        }

        public void SysLogError(string message)
        {
            _systemLoggingService.Error("Initial Copynumber Ref Creation: " + message);
        }

        public void SysLogInfo(string message)
        {
            _systemLoggingService.Information("Initial Copynumber Ref Creation: " + message);
        }

        /// <summary>
        /// Both finalize hooks are empty for this context.
        /// </summary>
        public void StartFinalize()
        {
        }

        public void EndFinalize()
        {
        }
    }

    public class CNRefCreationWorkflowException : Exception
    {
        public CNRefCreationWorkflowException(string str)
            : base(str)
        {
        }

        /// <summary>
        /// The cause is kept only in InternalException; base(str) leaves Exception.InnerException
        /// null, so handlers must read InternalException to see it.
        /// </summary>
        public CNRefCreationWorkflowException(string str, Exception exception)
            : base(str)
        {
            InternalException = exception;
        }

        public Exception InternalException { get; private set; }
    }
}
