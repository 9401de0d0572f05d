using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;

namespace AGATHA_ResultViews.PlateView
{
    /// <summary>
    /// Gives a well of the plate view its value, or with the parameter "Color" its brush from the
    /// tab's colour manager. The values are the WellVM, the PlateTabVM and the tab's RefreshFlag,
    /// which is bound only so that the cell reads again when the tab asks for a redraw.
    /// </summary>
    public class WellConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            var well = values[0] as WellVM;
            var tab = values[1] as PlateTabVM;
            if (well == null || tab == null)
                return null;
            if ("Color".Equals(parameter))
            {
                var colorManager = tab.ColorPicker?.ColorManager;
                return colorManager == null ? null : new SolidColorBrush(colorManager.GetColor(well.Row));
            }
            return tab.GetValue(well.Row);
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
