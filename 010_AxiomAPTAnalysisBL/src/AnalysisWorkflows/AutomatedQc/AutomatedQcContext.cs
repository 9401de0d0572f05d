/*
 * Shared state for the automated QC pipeline actions: it carries the workflow and its analysis
 * result, records termination, and routes messages to the result, the workflow's display message
 * and the log files. Terminate marks the run failed and records the error. StartFinalize and
 * EndFinalize bracket a finalization phase so that a terminated run keeps its error message even
 * if finalization overwrites Workflow.Message. For that to work, StartFinalize must be called
 * before EndFinalize.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using DataAccess;
using DataAccess.Services;

namespace AxiomAPTAnalysisBL.AnalysisWorkflows.AutomatedQc
{
    internal class AutomatedQcContext : IAutomatedQcContext
    {
        private readonly ILoggingService _systemLoggingService;
        private readonly IConfigurationService _configurationService;

        public bool Terminated { get; private set; }

        public IWorkflowInfo Workflow { get; }

        public IAnalysisResult AnalysisResult { get; }

        private string handlerErrorMsg;

        /// <summary>
        /// Null until IsPlateNorm is first read; after that it caches the result for the lifetime
        /// of the context.
        /// </summary>
        private bool? _plateNorm = null;

        public bool IsPlateNorm
        {
            get
            {
                //// Lazy initialization of the variable
                if (!_plateNorm.HasValue)
                {
                    var probesetGenotyping = Workflow.GetAnalysisConfig().Steps
                        .FirstOrDefault(s => s.Name.Equals("probeset_genotyping", StringComparison.OrdinalIgnoreCase));
                    // A missing do-plate-norm entry yields false.
                    _plateNorm = probesetGenotyping.AnalysisFiles.FirstOrDefault(n => n.Name.Equals("do-plate-norm", StringComparison.OrdinalIgnoreCase))?.IsChecked ?? false;
                }

                return _plateNorm.Value;
            }
        }

        public bool SkipToStepF { get; set; }

        public string ApplicationDirectory => _configurationService.ApplicationDirectory;

        public AutomatedQcContext(IWorkflowInfo workflow, IAnalysisResult analysisResult, ILoggingService loggingService, IConfigurationService configurationService)
        {
            _systemLoggingService = loggingService;
            _configurationService = configurationService;

            Workflow = workflow;
            AnalysisResult = analysisResult;
        }

        public void Terminate(string errorMsg = null, string[] analysisResultMessages = null)
        {
            Terminated = true;
            // A cancelled workflow stays Cancelled; any other status becomes Fail.
            if (Workflow.Status != WorkflowStatus.Cancelled)
            {
                Workflow.Status = WorkflowStatus.Fail;
            }

            // Explicit result messages take precedence; otherwise errorMsg alone is recorded. With
            // both null nothing is added, so Workflow.Message stays as it was.
            if (analysisResultMessages != null || errorMsg != null)
                AddAnalysisResultMessage(analysisResultMessages ?? new[] { errorMsg });

            // A blank errorMsg may still have been added as a result message above, but it is
            // neither shown nor logged.
            if (!string.IsNullOrWhiteSpace(errorMsg))
            {
                Workflow.Message = errorMsg;
                WorkflowLogError(errorMsg);
                WorkflowLogDebug(errorMsg); //// For the time being log all errors to debug file as well
            }
        }

        public void WorkflowLogError(string errorMsg)
        {
            JobOrderHelper.LogToAxiomWorkflowLogFile(errorMsg);
        }

        public void WorkflowLogDebug(string msg)
        {
            JobOrderHelper.LogToFile(msg);
        }

        /// <summary>
        /// Adds a new analysis result message.
        /// </summary>
        public void AddAnalysisResultMessage(params string[] msg)
        {
            AnalysisResult.WorkflowMessages.AddRange(msg);
            // The last of the given messages becomes the workflow's displayed message.
            Workflow.Message = msg.Last();
        }

        public void StartFinalize()
        {
            if (Terminated)
            {
                handlerErrorMsg = Workflow.Message;
            }
        }

        public void EndFinalize()
        {
            if (Terminated && handlerErrorMsg != null)
            {
                Workflow.Message = handlerErrorMsg;
            }
        }
    }
}
