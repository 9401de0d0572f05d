/*
 * WPF one-way converter that pulls a typed value out of a bound RowVM through the supplied
 * retriever.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using AGATHA_ResultViews.Table.Row;

namespace AGATHA_ResultViews.Table
{
    public class RowConverter<T> : IValueConverter
    {
        private readonly IValueRetriever<T> _retriever;
        private readonly T _defaultValue;

        public RowConverter(IValueRetriever<T> retriever, T defaultValue = default(T))
        {
            _retriever = retriever;
            _defaultValue = defaultValue;
        }

        #region IValueConverter Members
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var row = value as RowVM;
            T retValue;
            if (row != null && _retriever.TryGetValue(row, out retValue))
                return retValue;

            // Used when the bound value is not a RowVM or the retriever reports no value.
            return _defaultValue;
        }
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Nothing is written back to the row; the binding gets null.
            return null;
        }
        #endregion
    }
}
