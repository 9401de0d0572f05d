/*
 * Turns a bound value into a WPF Visibility. Null collapses the element so it takes no layout
 * space, and any other value shows it.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace AGATHA_ResultViews.Common {

    internal class NullObjectVisibilityConverter : IValueConverter {

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
            return (value == null) ? Visibility.Collapsed : Visibility.Visible;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
            return null;
        }
    }
}
