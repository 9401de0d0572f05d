/*
 * Colours a cell by exact lookup of its retrieved value in a dictionary of brushes, each passed
 * through GetDarkerBrush when stored by the constructors or UpdateBrush. A value whose text starts
 * with "#" skips the lookup and is drawn in its own colour when valid and supported. Missing, null
 * or unlisted values get DefaultBrush, which is frozen when set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using AGATHA_Library;

namespace AGATHA_ResultViews.Table
{
    public class ValuesHighlightConverter<T> : CellBackgroundConverter
    {
        private readonly IValueRetriever<T> _valueRetriever;
        private readonly IDictionary<T, Brush> _valueBrushes;
        private Brush _defaultBrush = Brushes.Transparent;

        /// <summary>
        /// Shared by both public constructors; it sets the default through DefaultBrush so that
        /// brush is frozen.
        /// </summary>
        private ValuesHighlightConverter(IValueRetriever<T> valueRetriever)
        {
            _valueRetriever = valueRetriever;
            DefaultBrush = GetDefaultBackground();
        }

        public ValuesHighlightConverter(IValueRetriever<T> valueRetriever, 
            IDictionary<T, Color> valueColors) : this(valueRetriever)
        {
            // The copy uses T's default equality comparer, not the source dictionary's, so a
            // case-insensitive source becomes a case-sensitive lookup here.
            _valueBrushes = new Dictionary<T, Brush>(valueColors.Select(
                item => new KeyValuePair<T, Brush>(item.Key, GetDarkerBrush(item.Value))).ToDictionary(item => item.Key, item => item.Value));
        }

        public ValuesHighlightConverter(IValueRetriever<T> valueRetriever,
            IDictionary<T, Brush> valueBrushes) : this(valueRetriever)
        {
            _valueBrushes = new Dictionary<T, Brush>(valueBrushes.Select(
                item => new KeyValuePair<T, Brush>(item.Key, GetDarkerBrush(item.Value))).ToDictionary(item => item.Key, item => item.Value));
        }

        public Brush DefaultBrush
        {
            get => _defaultBrush;
            set
            {
                _defaultBrush = value;
                if (_defaultBrush != null && _defaultBrush.CanFreeze)
                {
                    _defaultBrush.Freeze();
                }
            }
        }

        /// <summary>
        /// The indexer adds a new value or replaces the brush of an existing one, so repeated calls
        /// for one value keep only the last colour.
        /// </summary>
        public void UpdateBrush(T value, Color color)
        {
            _valueBrushes[value] = GetDarkerBrush(color);
        }

        public void UpdateBrush(T value, Brush brush)
        {
            _valueBrushes[value] = GetDarkerBrush(brush);
        }

        protected override Brush GetBrush(RowVM row)
        {
            if (!_valueRetriever.TryGetValue(row, out var value))
            {
                return DefaultBrush;
            }

            // A user-set hex colour is drawn as given, neither shifted nor frozen; an invalid or
            // unsupported one gets DefaultBrush.
            if (value != null && (value.ToString().StartsWith("#")))
            {
                if (!AGATHA_Library.Utils.IsValidHexColor(value.ToString())
                    || !AGATHA_Library.Utils.IsSupportedColor(value.ToString()))
                    return DefaultBrush;
                var color = Utils.GetColorByHexValue(value.ToString());
                var b1 = new SolidColorBrush(color);

                return b1;
            }

            // A null value would throw in ContainsKey, so it gets DefaultBrush; "#" values return earlier.
            if (value == null || !_valueBrushes.ContainsKey(value))
            {
                return DefaultBrush;
            }

            // The stored brush is the shifted, translucent version of the given colour, not the
            // colour itself.
            return _valueBrushes[value];
        }
    }
}
