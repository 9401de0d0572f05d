/*
 * Greys out cells whose float is missing: when the retriever cannot supply a value for the row, or
 * supplies NaN, the cell gets a grey brush at 0.4 opacity, and any real number keeps the
 * transparent default.
 */
using System.Windows.Media;
using AGATHA_ResultViews.Table.Row;

namespace AGATHA_ResultViews.Table
{
    public class EmptyValueHighlightConverter : CellBackgroundConverter.CellBackgroundConverter
    {
        private readonly IValueRetriever<float> _valueRetriever;

        public EmptyValueHighlightConverter(IValueRetriever<float> valueRetriever)
        {
            _valueRetriever = valueRetriever;
        }

        protected override Brush GetBrush(RowVM row)
        {
            if (!_valueRetriever.TryGetValue(row, out var value) || float.IsNaN(value))
            {
                return GetEmptyValueBackground();
            }

            return GetDefaultBackground();
        }

        private static SolidColorBrush GetEmptyValueBackground()
        {
            // A new frozen brush is built on every call rather than cached.
            var brush = new SolidColorBrush(Colors.Gray) { Opacity = 0.4 };
            brush.Freeze();
            return brush;
        }
    }
}
