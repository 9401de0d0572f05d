/*
 * Lists concordance comparison scopes as flags, each carrying a Description text for the type
 * converter.
 */
using System;
using System.ComponentModel;
using AGATHA_Resources.Common;

namespace AGATHA_ResultViews.Concordance
{
    [TypeConverter(typeof(EnumDescriptionTypeConverter))]
    [Flags]
    public enum ConcordanceCompareType
    {
        [Description("All")]
        AllCombinations = 0,
        [Description("Selected")]
        SelectedSamples = 1,
        [Description("All, To ref")]
        ToReference = 2,
        /// <summary>
        /// Value 3 is SelectedSamples | ToReference; AllCombinations is 0, the state with no flags
        /// set.
        /// </summary>
        [Description("Selected, To ref")]
        SelectedSamplesToReference = 3
    }
}
