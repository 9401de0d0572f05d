/*
 * Picks a cell background by exact lookup of a row's value in a dictionary of brushes, each
 * darkened through GetDarkerBrush when stored. Hex color strings starting with '#' get their own
 * color when valid and supported. Rows without a value, unknown values and null all get
 * DefaultBrush.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using AGATHA_ResultViews.Table.Row;
using DataAccess;

namespace AGATHA_ResultViews.Table.CellBackgroundConverter
{
    public class ValuesHighlightConverter<T> : CellBackgroundConverter
    {
        private readonly IValueRetriever<T> _valueRetriever;
        private readonly IDictionary<T, Brush> _valueBrushes;
        private Brush _defaultBrush = Brushes.Transparent;

        private ValuesHighlightConverter(IValueRetriever<T> valueRetriever)
        {
            _valueRetriever = valueRetriever;
            // DefaultBrush comes from the base's GetDefaultBackground and is frozen by the setter
            // when it can be.
            DefaultBrush = GetDefaultBackground();
        }

        public ValuesHighlightConverter(IValueRetriever<T> valueRetriever, IDictionary<T, Color> valueColors) : this(valueRetriever)
        {
            // The copy uses the default equality comparer for T, not any comparer the passed
            // dictionary was built with.
            _valueBrushes = valueColors
                .Select(item => new KeyValuePair<T, Brush>(item.Key, GetDarkerBrush(item.Value)))
                .ToDictionary(item => item.Key, item => item.Value);
        }

        public ValuesHighlightConverter(IValueRetriever<T> valueRetriever, IDictionary<T, Brush> valueBrushes) : this(valueRetriever)
        {
            _valueBrushes = valueBrushes
                .Select(item => new KeyValuePair<T, Brush>(item.Key, GetDarkerBrush(item.Value)))
                .ToDictionary(item => item.Key, item => item.Value);
        }

        public Brush DefaultBrush
        {
            get { return _defaultBrush; }
            set
            {
                _defaultBrush = value;
                if (_defaultBrush != null && _defaultBrush.CanFreeze)
                    _defaultBrush.Freeze();
            }
        }

        /// <summary>
        /// Adds the value if absent or replaces its brush, so later lookups see the change at once.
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
            T value;
            if (!_valueRetriever.TryGetValue(row, out value))
            {
                return DefaultBrush;
            }

            if(value!= null && value.ToString().StartsWith("#"))
            {
                if (!Utils.IsValidHexColor(value.ToString()) || !Utils.IsSupportedColor(value.ToString()))
                {
                    return DefaultBrush;
                }
                else
                {
                    return new SolidColorBrush(Utils.GetColorByHexValue(value.ToString()));
                }
            }

            // A null value gets the default brush, because a dictionary does not accept null
            // keys.
            if (value == null || !_valueBrushes.ContainsKey(value))
            {
                return DefaultBrush;
            }

            return _valueBrushes[value];
        }
    }
}
