/*
 * One region's report row: the setting's normal state and minimum, plus the count of given states
 * that equal that normal state, compared without case.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace AxiomAPTAnalysisBL.AnalysisWorkflows.CopynumberRefCreation.CheckMinimumNumberOfSamplesPerRegion
{
    internal sealed class CnRegionNormalReportModel
    {
        #region Properties
        internal string CnRegionName { get; private set; }
        internal string NormalCNState { get; private set; }
        internal int MinimumNormalSamples { get; private set; }
        internal int AvailableNormalSamples { get; private set; }
        internal bool SampleAvailabilityStatus { get; private set; }
        #endregion

        #region Constructor
        internal CnRegionNormalReportModel(
            string cnRegionName, CnRegion cnRegionSetting, IEnumerable<string> availableCnStates)
        {
            CnRegionName = cnRegionName;
            NormalCNState = cnRegionSetting.NormalCnState;
            MinimumNormalSamples = cnRegionSetting.MinCountNormalCnState;
            // A null state list, meaning the region has no passing calls, counts as 0.
            AvailableNormalSamples = availableCnStates != null
                ? availableCnStates.Where(x => x.Equals(NormalCNState, StringComparison.OrdinalIgnoreCase)).Count()
                : 0;
            // Example: normal state "2", states "2","2","3" and a minimum of 3 give 2 available,
            // so the status is false; a minimum of 0 always passes.
            SampleAvailabilityStatus = AvailableNormalSamples >= MinimumNormalSamples;
        }
        #endregion
    }
}
