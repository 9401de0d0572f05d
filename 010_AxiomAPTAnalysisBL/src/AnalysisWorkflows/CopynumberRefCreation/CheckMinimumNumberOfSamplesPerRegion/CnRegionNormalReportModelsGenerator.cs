/*
 * Builds a report model for each region in the fixed calls, counting only the calls whose sample
 * is in the passed list.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace AxiomAPTAnalysisBL.AnalysisWorkflows.CopynumberRefCreation.CheckMinimumNumberOfSamplesPerRegion
{
    internal sealed class CnRegionNormalReportModelsGenerator
    {
        internal IEnumerable<CnRegionNormalReportModel> Generate(
            IEnumerable<CnRegion> cnRegionRefSettings, IEnumerable<FixedCnRegionCallModel> fixedCnRegionCallModels, IEnumerable<string> samples)
        {
            var passedFixedCnRegionCallModels = fixedCnRegionCallModels.Where(x => samples.Contains(x.SampleName));

            var cnRegionNormalReportModels = new List<CnRegionNormalReportModel>();

            var allCnRegionGroups = fixedCnRegionCallModels.GroupBy(x => x.CnRegion);
            var passedCnRegionGroups = passedFixedCnRegionCallModels.GroupBy(x => x.CnRegion);
            foreach (var cnRegionGroup in allCnRegionGroups)
            {
                var groupCnRegionName = cnRegionGroup.Key;

                // The region's own settings row is matched without case, falling back to the
                // generic region row. SingleOrDefault throws if either name appears more than once
                // in the settings.
                var cnRegion =
                    cnRegionRefSettings.SingleOrDefault(
                        x => x.CnRegionName.Equals(groupCnRegionName, StringComparison.OrdinalIgnoreCase))
                    ?? cnRegionRefSettings.SingleOrDefault(
                        x => x.CnRegionName.Equals(Constants.GENERIC_CN_REGION_NAME, StringComparison.OrdinalIgnoreCase));

                // Group keys are compared with ==, so this match is case-sensitive. A region with
                // no passed calls gets null states and 0 available samples.
                var matchingCnRegionGroup = passedCnRegionGroups.Where(x => groupCnRegionName == x.Key).FirstOrDefault();
                var passedCommits = matchingCnRegionGroup?.Select(a => a.CnState);

                // Regions with neither a named nor a generic settings row are left out of the
                // report.
                if (cnRegion != null)
                {
                    var cnRegionNormalReportModel = new CnRegionNormalReportModel(groupCnRegionName, cnRegion, passedCommits);
                    cnRegionNormalReportModels.Add(cnRegionNormalReportModel);
                }
            }
            return cnRegionNormalReportModels;
        }
    }
}
