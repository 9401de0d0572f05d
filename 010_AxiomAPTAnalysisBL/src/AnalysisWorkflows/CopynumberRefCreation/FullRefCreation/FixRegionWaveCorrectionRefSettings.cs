/*
 * Carries the fixed CN region calls file path that FixRegionWaveCorrectionRef sends to APT2.
 */
namespace AxiomAPTAnalysisBL.AnalysisWorkflows.CopynumberRefCreation.FullRefCreation
{
    public class FixRegionWaveCorrectionRefSettings
    {
        public string FixedCnRegionCallsFile { get; set; }
    }
}
