/*
 * Graph settings with a threshold line visibility flag and a ratio, both left at false and 0 by
 * the constructor.
 */
using System;

namespace AGATHA_ResultViews.Graph
{
    [Serializable]
    public class GraphSettingsWithThresholdLine : GraphSettings
    {
        public Boolean ThresholdLineVisible
        {
            get;
            set;
        }

        public Double ThresholdLineRatio
        {
            get;
            set;
        }

        public GraphSettingsWithThresholdLine(String tabName, String columnX, String columnY, GraphType graphType, Boolean isDefault) 
            : base(tabName, columnX, columnY, graphType, isDefault)
        { }
    }
}
