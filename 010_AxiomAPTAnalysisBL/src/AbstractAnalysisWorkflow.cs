/*
 * Supplies the shared base for analysis workflows: a factory picks the concrete workflow from the
 * workflow mode, and the optional steps throw by default until a subclass overrides them. Static
 * helpers copy workflow parts into an analysis result and write thresholds and the version to the
 * log. Subclasses keep the workflow in a protected field that AddMessage writes to.
 */
using System;
using System.IO;
using System.Collections.Generic;
using DataAccess;
using DataAccess.Services;
using DataAccess.Interfaces;
using AxiomAPTAnalysisBL.AnalysisWorkflows;
using AxiomAPTAnalysisBL;
using AGATHA_Library;

namespace AxiomAPTAnalysisBL
{
    public abstract class AbstractAnalysisWorkflow : IAnalysisWorkflow
    {
        /// <summary>
        /// Must be assigned by the subclass before AddMessage is called, since AddMessage writes
        /// through it.
        /// </summary>
        protected IWorkflowInfo _workflow;

        public abstract bool RunWorkflow();

        /// <summary>
        /// The optional steps below are virtual and throw NotImplementedException by default, so a
        /// caller may only invoke the ones the concrete workflow overrides.
        /// </summary>
        public virtual void AbortCleanupForReanalyzeSnp()
        {
            throw new NotImplementedException();
        }

        public virtual bool RunOtvCallerWorkflow(IAnalysisResult analysisResult, string snpPosteriorsFile, string pidFile, Utils.SetCancellable d)
        {
            throw new NotImplementedException();
        }

        public virtual bool RunPsClassificationSupplemental(IAnalysisResult analysisResult, string snpPosteriorsFile, Utils.SetCancellable d)
        {
            throw new NotImplementedException();
        }

        public virtual bool RunSnpqcWorkflow(IAnalysisResult analysisResult, string biallelicSnpPosteriorsFile, string multiAllelicSnpPosteriorsFile, bool runSupplemental, bool useSsPs)
        {
            throw new NotImplementedException();
        }

        public static IAnalysisWorkflow CreateAnalysisWorkflow(IWorkflowInfo workflowInfo, ILoggingService loggingService, IConfigurationService configurationService)
        {
            // The name match is exact and case-sensitive. "dual" selects sample rescue, and any
            // other name, including "Dual", falls through to the standard analysis, which is the
            // only one given the logging and configuration services.
            if (workflowInfo.WorkflowMode.WorkflowName == "dual")
            {
                return new SampleRescueWorkflowBL(workflowInfo);
            }

            return new AxiomAPTAnalysis(workflowInfo, loggingService, configurationService);
        }

        /// <summary>
        /// The progress hooks do nothing here, and StepProgress always reports true, so loops that
        /// stop on a false result run to completion.
        /// </summary>
        protected void SetProgressCount(int count, string message) { }

        protected bool StepProgress() { return true; }

        protected void TerminateProgress() { }

        /// <summary>adds a message to be displayed when the workflow has finished.</summary>
        /// <param name="message">the message.</param>
        /// <returns>true - supplied for convience.</returns>
        protected bool AddMessage(string message)
        {
            // Each call replaces the previous message, so only the last one is shown.
            _workflow.Message = message;
            return true;
        }

        internal static void AddWorkflowInfoToSuitcase(IWorkflowInfo workflow, IAnalysisResult analysisResult)
        {
            // Sample info is copied as text when that part exists and as binary otherwise. The
            // binary part is opened without an existence check, while the two settings parts are
            // copied only when present.
            if (workflow.PartExists("SampleInfo.txt"))
            {
                using (Stream stream = workflow.GetPart("SampleInfo.txt"))
                {
                    analysisResult.AddFile(stream, @"AxiomAnalysisSuiteData\sample_info.txt");
                }
            }
            else
            {
                using (Stream stream = workflow.GetPart("SampleInfo.bin"))
                {
                    analysisResult.AddFile(stream, @"AxiomAnalysisSuiteData\sample_info.bin");
                }
            }
            if (workflow.PartExists("AnalysisConfiguration.analysis_settings"))
            {
                using (Stream stream = workflow.GetPart("AnalysisConfiguration.analysis_settings"))
                {
                    analysisResult.AddFile(stream, @"AxiomAnalysisSuiteData\AnalysisConfiguration.analysis_settings");
                }
            }
            if (workflow.PartExists("AnalysisConfiguration.threshold_settings"))
            {
                using (Stream stream = workflow.GetPart("AnalysisConfiguration.threshold_settings"))
                {
                    analysisResult.AddFile(stream, @"AxiomAnalysisSuiteData\AnalysisConfiguration.threshold_settings");
                }
            }
        }

        internal static void AddWorkflowInfoToLog(IWorkflowInfo workflow)
        {
            ConfigurationInfoHelper.WriteThresholds(workflow);

            // Thresholds are written first, then the version line.
            JobOrderHelper.LogToFile("Version: " + VersionUtils.GetVersionString());
        }

        public static List<string> ValidateFolder(string folderPath)
        {
            return JobOrderHelper.ValidateFolder(folderPath);
        }

        public static bool calculateFilteredCR(IWorkflowInfo workflow, IAnalysisResult analysisResult, List<SampleInfo> sampleInfos)
        {
            // Delegates unchanged to AnalysisWorkflow.
            return AnalysisWorkflow.calculateFilteredCR(workflow, analysisResult, sampleInfos);
        }
    }
}
