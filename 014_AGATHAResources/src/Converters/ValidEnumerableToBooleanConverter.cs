using System;
using System.Collections;
using System.Globalization;
using System.Linq;
using System.Windows.Data;

namespace AGATHA_Resources.Converters
{
    /// <summary>
    /// Converts a list of T to true when its items are valid: all of them, or with IsAllValidItems
    /// false at least one. A null or empty list gives false.
    /// </summary>
    public abstract class ValidEnumerableToBooleanConverter<T> : IValueConverter
    {
        protected ValidEnumerableToBooleanConverter()
        {
            IsAllValidItems = true;
        }

        public bool IsAllValidItems { get; protected set; }

        protected abstract bool IsValidItem(T item);

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var items = (value as IEnumerable)?.OfType<T>().ToList();
            if (items == null || items.Count == 0) return false;

            return IsAllValidItems ? items.All(IsValidItem) : items.Any(IsValidItem);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
