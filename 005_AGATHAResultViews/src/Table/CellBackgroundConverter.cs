/*
 * Turns a table row view model into a cell background brush for WPF bindings: Convert hands a
 * RowVM to the subclass's GetBrush and yields null for any other input, while ConvertBack returns
 * the value unchanged. The static helpers give subclasses shared brush rules: a transparent
 * default, a colour shifted by 0.2 at 0.8 opacity, and a plain colour at 0.8 opacity. Each new
 * brush is frozen when it can be, so it can be reused between cells.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;
using AGATHA_Resources.Helpers;
using AGATHA_ResultViews.Table.Row;

namespace AGATHA_ResultViews.Table.CellBackgroundConverter
{
    public abstract class CellBackgroundConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var row = value as RowVM;

            if (row != null)
            {
                return GetBrush(row);
            }

            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value;
        }

        protected abstract Brush GetBrush(RowVM row);

        protected static Brush GetDarkerBrush(Brush brush)
        {
            if (brush == null)
                return null;
            // A brush that is not a SolidColorBrush has no single colour, so it takes
            // Transparent's colour and the overload below turns it back into Transparent.
            var color = (brush as SolidColorBrush ?? Brushes.Transparent).Color;
            return GetDarkerBrush(color);
        }

        protected static Brush GetDarkerBrush(Color originColor)
        {
            // Transparent is returned as is rather than shifted, so an unset colour stays
            // invisible.
            if (originColor == Colors.Transparent) return Brushes.Transparent;
            
            var brush = new SolidColorBrush(originColor.ShiftColor(0.2)) {Opacity = 0.8};
            if (brush.CanFreeze)
            {
                brush.Freeze();
            }

            return brush;
        }

        protected static Brush GetDefaultBackground()
        {
            return Brushes.Transparent;
        }

        protected static SolidColorBrush ColorToBrush(Color color)
        {
            var brush = new SolidColorBrush(color) { Opacity = 0.8 };
            if (brush.CanFreeze)
            {
                brush.Freeze();
            }

            return brush;
        }
    }
}
