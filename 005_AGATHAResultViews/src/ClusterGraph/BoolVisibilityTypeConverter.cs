using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using DataAccess;

namespace AGATHA_ResultViews.ClusterGraph
{
    /// <summary>
    /// Ignores the bound value and returns Visible only when CallConverter.MaximumAlleles is above
    /// 2, otherwise Collapsed. The result changes only when the binding is evaluated again.
    /// ConvertBack returns null.
    /// </summary>
    public class BoolVisibilityTypeConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return CallConverter.MaximumAlleles > 2 ? Visibility.Visible : Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
