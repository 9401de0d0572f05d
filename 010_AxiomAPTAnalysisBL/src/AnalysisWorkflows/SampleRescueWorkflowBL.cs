/*
 * Drives a sample rescue run end to end. It creates and disposes the analysis result, runs
 * SampleRescueWorkflow with this class's message and progress callbacks, and optimizes the result
 * on success. RunWorkflow turns any exception into a false result, with its message on the
 * workflow and in the log. It runs abort cleanup when a cancelled run fails, and always cleans the
 * APT temp folder and runs post-analysis with the outcome.
 */
using System;
using Zensaro.AnalysisInterop;
using Zensaro.AnalysisInterop.MessageCallBackInterop;
using Zensaro.AnalysisInterop.ProgressCallBackInterop;
using DataAccess;
using AGATHA_Library;
using DataAccess.Services;

namespace AxiomAPTAnalysisBL.AnalysisWorkflows
{
    internal class SampleRescueWorkflowBL : AbstractAnalysisWorkflow
    {
        public SampleRescueWorkflowBL(IWorkflowInfo workflow)
        {
            _workflow = workflow;
        }

        public override bool RunWorkflow()
        {                      
            bool result = false;
            try
            {
                AddMessage("Started " + _workflow.WorkflowMode.DisplayName + ".....................");
                result = RunAutomatedQcWorkflow();
            }
            catch (Exception ex)
            {
                _workflow.Message = ex.Message;                               
                JobOrderHelper.LogToFile("Exception in RunWorkflow " + ex.Message);
                JobOrderHelper.LogToFile("Exception in RunWorkflow StackTrace " + ex.StackTrace);
                result = false;
            }

            // Abort cleanup runs only when a cancel was requested and the run did not succeed, and
            // the warning is cleared first.
            if (_workflow.IsCancelling && (!result))
            {
                _workflow.WorkflowWarning = string.Empty;
                JobOrderHelper.AbortCleanup(_workflow);
            }

            // These run on every path, including after an exception, and post-analysis receives
            // the final result.
            JobOrderHelper.CleanupAptTempFolder(_workflow.OutputPath);
            JobOrderHelper.PostAnalysis(_workflow, result);
            return result;
        }

        private bool RunAutomatedQcWorkflow()
        {
            // Abort cleanup runs before the result is created, as well as after a failed cancelled
            // run.
            JobOrderHelper.AbortCleanup(_workflow);

            // The result is disposed when this block exits: after Optimize on success, and on
            // failure or exception alike.
            using (IAnalysisResult analysisResult = AnalysisResult.Create(_workflow))
            {
                analysisResult.WorkflowMode = _workflow.WorkflowMode;
                var qcWorkflow = new SampleRescueWorkflow();
                qcWorkflow.Init(_workflow);

                AddWorkflowInfoToSuitcase(_workflow, analysisResult);                

                string genotypingResultsDir;
                bool result = qcWorkflow.Run(analysisResult, _workflow, out genotypingResultsDir, 
                    AddMessage, SetProgressCount, StepProgress, TerminateProgress);

                JobOrderHelper.LogToFile("Bef Optimize logic ");
                // Optimize runs only for a successful run.
                if (result)
                {                    
                    analysisResult.Optimize();
                }
                JobOrderHelper.LogToFile("After Optimize logic ");                

                return result;
            }
        }
    }
}
