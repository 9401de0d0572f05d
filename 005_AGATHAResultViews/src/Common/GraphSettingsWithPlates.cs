/*
 * Serializable graph settings that add per-plate state, keyed by string, and a flag for using the
 * plate name. The constructor does not create the PlateSettings dictionary, so it stays null until
 * it is assigned.
 */
using System;
using System.Collections.Generic;

namespace AGATHA_ResultViews.Common
{
    
    [Serializable]
    public class GraphSettingsWithPlates : GraphSettings
    {
        public IDictionary<string, PlateSettings> PlateSettings { get; set; }
        public bool UsePlateName { get; set; }

        public GraphSettingsWithPlates(string tabName, string columnX, string columnY, GraphType graphType, bool isDefault, bool usePlateName)
            : base(tabName, columnX, columnY, graphType, isDefault)
        {
            UsePlateName = usePlateName;
        }
    }

    [Serializable]
    public struct PlateSettings
    {
        public bool IsExpanded { get; set; }
    }
}
