/*
 * Holds the shared state for the initial copy-number reference run, the counterpart of the
 * best-practices context behind ICopynumberRefCreationContext. It carries the workflow, analysis
 * result, configured settings and per-step option objects read by pipeline actions. Compared with
 * best practices, it turns on QC output and the sample and well checks and keeps the temporary
 * model in the output CNRef folder. It also mirrors the last added result message into the
 * workflow message, and Terminate and Stop end the run as failed or complete.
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
    public sealed class InitialCopynumberRefCreationContext : ICopynumberRefCreationContext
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

        public InitialCopynumberRefCreationContext(IWorkflowInfo workflow, IAnalysisResult analysisResult, ILoggingService loggingService, IConfigurationService configurationService)
        {            
            _systemLoggingService = loggingService;
            _configurationService = configurationService;
            Workflow = workflow;
            AnalysisResult = analysisResult;            
            Settings = _configurationService.GetWorkflowSettings(workflow).CNRefSettings;
            // QC output from the fixed-region metrics is written in this mode, unlike best
            // practices.
            FixedRegionPerformanceMetricsSettings = new FixedRegionPerformanceMetricsSettings()
            {
                WriteQC = true,
            };
            // Samples are filtered here. Matched-sample and matched-well rates are checked,
            // samples with mismatched wells are dropped, only passing samples go on, and the
            // fixed-region calls file is written.
            SampleAndPlateIdentificationSettings = new SampleAndPlateIdentificationSettings()
            {
                ChkMatchedSamplesRate = true,
                ChkMatchedWellRate = true,
                RemoveSamplesWithMismatchWells = true,
                PassAllSamplesThruToNextStep = false,
                WriteFixedRegionsCallsFile = true
            };
            // Points the wave-correction step at the fixed-region calls file, e.g.
            // <OutputPath>\CNRef\fixed_cnregion.ref_calls.txt.
            FixRegionWaveCorrectionRefSettings = new FixRegionWaveCorrectionRefSettings()
            {
                FixedCnRegionCallsFile = Path.Combine(workflow.OutputPath, Constants.REF_FOLDER, Constants.FIXED_REGIONS_CALLS_FILE)
            };
        }
        public Step GetAnalysisConfigStep()
        {
            return Workflow.GetAnalysisConfig().Steps.FirstOrDefault(s => s.Name.Equals(Constants.INITIAL_COPYNUMBER_REF_CREATION_STEP_NAME, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Failed unless already cancelled. AddAnalysisResultMessage here also sets
        /// Workflow.Message to its last entry, so a non-blank errorMsg then overwrites that
        /// message. With a blank errorMsg, the last of analysisResultMessages stays as the workflow
        /// message.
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
        /// Ends early as a success and overrides any prior status. A non-blank msg becomes a result
        /// message, the workflow message, the workflow warning and an entry in both logs.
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

        /// <summary>
        /// Appends every message to the result list and shows the last one as the current workflow
        /// message. msg must hold at least one entry, since Last throws on an empty sequence.
        /// </summary>
        public void AddAnalysisResultMessage(params string[] msg)
        {
            AnalysisResult.WorkflowMessages.AddRange(msg);
            Workflow.Message = msg.Last();
        }

        /// <summary>
        /// The temporary model goes into the run's own output folder, e.g. batch B1 gives
        /// &lt;OutputPath&gt;\CNRef\B1.cn_models. The full reference name points under the
        /// library's custom folder instead.
        /// </summary>
        public string GetTempReferenceName()
        {
            return Path.Combine(Workflow.OutputPath, Constants.REF_FOLDER, Workflow.BatchName + ".cn_models");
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

        public void StartFinalize()
        {
        }

        public void EndFinalize()
        {
        }
    }
}
