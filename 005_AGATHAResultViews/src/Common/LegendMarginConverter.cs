/*
 * Turns a GraphRange into legend margins: the left margin is half the width of the range's maximum
 * value, rendered as Segoe UI 11 text, plus 3. The top is 20, the right is 7 and the bottom is 0.
 * Any other value gives null.
 */
using System;
using System.Globalization;
using System.Windows;
using AGATHA_Library;
using DataAccess;
using AGATHA_ResultViews.Graph;
using System.Windows.Data;
using System.Windows.Media;

namespace AGATHA_ResultViews.Common
{
    public class LegendMarginConverter : IValueConverter
    {
        #region IValueConverter implementation
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value != null && value is GraphRange)
            {
                var range = (GraphRange)value;
                var tx = new FormattedText(Utils.RoundDoubleToString(range.Max), CultureInfo.CurrentUICulture,
                   FlowDirection.LeftToRight,
                   new Typeface(new FontFamily("Segoe UI"), FontStyles.Normal, FontWeights.Normal, FontStretches.Normal), 11, Brushes.Black, null, TextFormattingMode.Display);
                // If the label measures 30 wide, the left margin is Math.Round(15 + 3) = 18.
                return new Thickness(Math.Round(tx.Width / 2 + 3), 20, 7, 0);
            }
            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value;
        }
        #endregion
    }
}
