/*
 * Workflow entry points for the main run, SNP QC, supplemental ps-classification and OTV caller,
 * each reporting success as bool, plus abort cleanup; ExecutionStatus holds run states.
 */
using DataAccess.Services;
using static DataAccess.Utils;
using System;

namespace AxiomAPTAnalysisBL
{
    public interface IAnalysisWorkflow
    {
        bool RunWorkflow();
        bool RunSnpqcWorkflow(IAnalysisResult analysisResult, String biallelicSnpPosteriorsFile, String multiAllelicSnpPosteriorsFile, bool runSupplemental, bool useSsPs);
        bool RunPsClassificationSupplemental(IAnalysisResult analysisResult, string snpPosteriorsFile, SetCancellable d);
        bool RunOtvCallerWorkflow(IAnalysisResult analysisResult, string snpPosteriorsFile, string pidFile, SetCancellable d);

        void AbortCleanupForReanalyzeSnp();
    }

    /// <summary>
    /// The shown pipeline actions treat only Success as success.
    /// </summary>
    public enum ExecutionStatus { None, Pending, Started, InProcess, Success, Failed, CanceledByUser, AnalysisStep, Deleted, TerminatedUnexpectedly, TerminatedUnexpectedlyNotRecoverable }
}
