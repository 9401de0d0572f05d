/*
 * One row of the region reference settings. The region name and normal state are trimmed, and the
 * minimum count is parsed with int.Parse, so a non-numeric or blank value throws FormatException
 * while the file is read.
 */
namespace AxiomAPTAnalysisBL.AnalysisWorkflows.CopynumberRefCreation.CheckMinimumNumberOfSamplesPerRegion
{
    internal sealed class CnRegion
    {
        #region Properties
        internal string CnRegionName { get; private set; }
        internal string NormalCnState { get; private set; }
        internal int MinCountNormalCnState { get; private set; }
        #endregion

        #region Constructor
        internal CnRegion(string cnRegionName, string normalCnState, string minCountNormalCnState)
        {
            CnRegionName = cnRegionName.Trim();
            NormalCnState = normalCnState.Trim();
            MinCountNormalCnState = int.Parse(minCountNormalCnState.Trim());
        }
        #endregion
    }
}
