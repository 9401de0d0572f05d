using System.Collections.Generic;
using System.Windows.Data;

using AGATHA_Resources.Converters;

namespace AGATHA_AnalysisSetup.ThresholdSettings
{
    [ValueConversion(typeof(IList<ThresholdBaseVm>), typeof(bool))]
    public class ThresholdVMsToBooleanConverter : ValidEnumerableToBooleanConverter<ThresholdBaseVm>
    {
        /// <summary>
        /// Set the properties on the base class to not require all valid, only one valid.
        /// </summary>
        public ThresholdVMsToBooleanConverter()
        {
            // With this false, one visible threshold is enough for the converter to return true.
            IsAllValidItems = false;
        }

        /// <summary>
        /// Tell the converter to regard threshold VM instances that are visible.
        /// </summary>
        /// <param name="item">Item check to see if it is visible.</param>
        /// <returns>True if the item is visible.</returns>
        protected override bool IsValidItem(ThresholdBaseVm item)
        {
            // Only visibility counts here; other state of the threshold is ignored.
            return item.IsVisible;
        }
    }
}
