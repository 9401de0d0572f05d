/*
 * Serializable graph settings that add the threshold line's visibility and ratio. The constructor
 * only forwards the base fields, so both values must be set afterwards, as
 * ThresholdGraphTabVM.CreateGraphSettings does with an object initializer.
 */
using System;


namespace AGATHA_ResultViews.Common
{
    [Serializable]
    public class GraphSettingsWithThresholdLine : GraphSettings
    {
        public bool ThresholdLineVisible { get; set; }
        public double ThresholdLineRatio { get; set; }

        public GraphSettingsWithThresholdLine(string tabName, string columnX, string columnY, GraphType graphType, bool isDefault)
            : base(tabName, columnX, columnY, graphType, isDefault)
        {
        }
    }
}
