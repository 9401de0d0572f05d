/*
 * One row of the fixed region calls file, filled by FixedCnRegionCalls: sample file name, region
 * and copy number state.
 */
namespace AxiomAPTAnalysisBL.AnalysisWorkflows.CopynumberRefCreation.CheckMinimumNumberOfSamplesPerRegion
{
    internal sealed class FixedCnRegionCallModel
    {
        #region Properties
        internal string SampleName { get; set; }
        internal string CnRegion { get; set; }
        internal string CnState { get; set; }
        #endregion
    }
}
