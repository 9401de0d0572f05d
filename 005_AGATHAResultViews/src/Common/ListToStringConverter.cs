/*
 * WPF converter that turns the first list of key/value pairs in an observable collection into a
 * tooltip string, with one key and its value, separated by a tab, on each line. Only one-way
 * conversion is supported.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Data;

namespace AGATHA_ResultViews.Common
{
    [ValueConversion(typeof(List<string>), typeof(string))]
    public class ListToStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (targetType != typeof(string))
                throw new InvalidOperationException("The target must be a String");
            var note = (ObservableCollection<List<KeyValuePair<string, string>>>)value;
            // An empty collection gives null, and so does a first list that yields only
            // whitespace.
            if (note.Count == 0)
                return null;

            // Only note[0] is used. Each pair is prefixed with CRLF, so pairs (A,1) and (B,2)
            // produce "\r\nA\t1\r\nB\t2", which the Trim below cuts down to "A\t1\r\nB\t2".
            string sToolTip = note[0].Aggregate(string.Empty, (current, item) => current + ("\r\n" + item.Key + "\t" + item.Value));

            // Trim removes only CR and LF characters from the two ends, so leading or trailing
            // tabs and spaces remain.
            if (!string.IsNullOrWhiteSpace(sToolTip))
                return (sToolTip.Trim(new[] { '\r', '\n' }));
            else
                return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
