/*
 * Holds the QC outcomes shared between the sample and plate QC sub-steps and read by the summary
 * writers. Each float dictionary maps a sample ID to its measured DQC or call rate value.
 * PercentOKSamplesWarningPlates collects plate keys separated by spaces.
 */
using System.Collections.Generic;

namespace AxiomAPTAnalysisBL.AnalysisWorkflows.CopynumberRefCreation.QC
{
    public class QCResultsInfo
    {
        public Dictionary<string, float> FailedDishQCFiles = new Dictionary<string, float>();
        public Dictionary<string, float> PassedDishQCFiles = new Dictionary<string, float>();

        public Dictionary<string, float> FailedQCCallRateFiles = new Dictionary<string, float>();
        public Dictionary<string, float> PassedQCCallRateFiles = new Dictionary<string, float>();


        public Dictionary<string, int> GenderInfo = new Dictionary<string, int>();
        public List<string> MissingQCInfoCelsList = new List<string>();
        public Dictionary<string, float> FailedAvgQCCallRateFiles = new Dictionary<string, float>();
        public string PercentOKSamplesWarningPlates = string.Empty;
    }
}
