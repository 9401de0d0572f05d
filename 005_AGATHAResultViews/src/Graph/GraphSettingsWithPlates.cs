/*
 * Graph settings that also keep a per-plate entry keyed by string and a UsePlateName flag;
 * PlateSettings stays null until assigned.
 */
using System;
using System.Collections.Generic;

namespace AGATHA_ResultViews.Graph
{
    [Serializable]
    public class GraphSettingsWithPlates : GraphSettings
    {
        public IDictionary<String, PlateSettings> PlateSettings
        {
            get;
            set;
        }

        public Boolean UsePlateName
        {
            get; set;
        }
        
        public GraphSettingsWithPlates(String tabName, String columnX, String columnY, GraphType graphType, Boolean isDefault, Boolean usePlateName) 
            : base(tabName, columnX, columnY, graphType, isDefault)
        {
            UsePlateName = usePlateName;
		}
    }

    /// <summary>
    /// PlateSettings is a struct, so changing IsExpanded on a value read from the dictionary leaves
    /// the stored entry unchanged until it is written back.
    /// </summary>
    [Serializable]
    public struct PlateSettings
	{
        public Boolean IsExpanded
        {
            get;
            set;
        }
	}
}
