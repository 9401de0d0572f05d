/*
 * Colours a cell by where its value falls on an ordered scale of upper bounds: the first entry
 * whose bound is greater than or equal to the value supplies the brush. Each brush given to the
 * constructors or to UpdateBrush passes through GetDarkerBrush first, so the scale shows shifted,
 * translucent versions of the given colours. A value whose text starts with "#" skips the scale
 * and is drawn in its own colour if it is a valid, supported hex colour. A missing value, or one
 * above every bound, gets DefaultBrush.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using AGATHA_Library;

namespace AGATHA_ResultViews.Table
{
    public class ScaleHighlightConverter<T> : CellBackgroundConverter
    {
        private readonly IValueRetriever<T> _valueRetriever;
        private readonly IList<Tuple<T, Brush>> _valueBrushes;
        private Brush _defaultBrush = Brushes.Transparent;

        /// <summary>
        /// Shared by both public constructors; it sets DefaultBrush through the property so the
        /// default is frozen.
        /// </summary>
        private ScaleHighlightConverter(IValueRetriever<T> valueRetriever)
        {
            _valueRetriever = valueRetriever;
            DefaultBrush = GetDefaultBackground();
        }

        public ScaleHighlightConverter(IValueRetriever<T> valueRetriever,
            IList<Tuple<T, Color>> valueColors) : this(valueRetriever)
        {
            // Entries are kept in the given order and never sorted, so callers must pass bounds in
            // ascending order for the scan in GetBrush to work as a scale.
            _valueBrushes = new List<Tuple<T, Brush>>(valueColors.Select(item =>
                new Tuple<T, Brush>(item.Item1, GetDarkerBrush(item.Item2))));
        }

        public ScaleHighlightConverter(IValueRetriever<T> valueRetriever,
            IList<Tuple<T, Brush>> valueBrushes) : this(valueRetriever)
        {
            _valueBrushes = new List<Tuple<T, Brush>>(valueBrushes.Select(item =>
                new Tuple<T, Brush>(item.Item1, GetDarkerBrush(item.Item2))));
        }

        /// <summary>
        /// The setter freezes the assigned brush when possible, so after assignment that brush
        /// instance can no longer be changed.
        /// </summary>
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
        /// A negative index returns -1 and changes nothing. An index past the end appends instead,
        /// so the index actually used is returned: with 3 entries, index 10 appends at position 3
        /// and returns 3.
        /// </summary>
        public int UpdateBrush(int index, T value, Color color)
        {
            if (index < 0)
            {
                return -1;
            }

            if (index > _valueBrushes.Count - 1)
            {
                _valueBrushes.Add(new Tuple<T, Brush>(value, GetDarkerBrush(color)));
                return _valueBrushes.Count - 1;
            }

            _valueBrushes[index] = new Tuple<T, Brush>(value, GetDarkerBrush(color));
            return index;
        }

        /// <summary>
        /// Same rules as the Color overload; a brush that is not solid ends up transparent through
        /// GetDarkerBrush, and a null brush is stored as null.
        /// </summary>
        public int UpdateBrush(int index, T value, Brush brush)
        {
            if (index < 0)
            {
                return -1;
            }

            if (index > _valueBrushes.Count - 1)
            {
                _valueBrushes.Add(new Tuple<T, Brush>(value, GetDarkerBrush(brush)));
                return _valueBrushes.Count - 1;
            }

            _valueBrushes[index] = new Tuple<T, Brush>(value, GetDarkerBrush(brush));
            return index;
        }

        protected override Brush GetBrush(RowVM row)
        {
            if (!_valueRetriever.TryGetValue(row, out var value))
            {
                return DefaultBrush;
            }

            // A user-set hex colour is drawn as given, neither shifted nor frozen; an invalid or
            // unsupported one falls back to DefaultBrush instead of entering the scale.
            if (value != null && (value.ToString().StartsWith("#")))
            {
                if (!AGATHA_Library.Utils.IsValidHexColor(value.ToString())
                    || !AGATHA_Library.Utils.IsSupportedColor(value.ToString()))
                    return DefaultBrush;
                var color = Utils.GetColorByHexValue(value.ToString());
                var b1 = new SolidColorBrush(color);

                return b1;
            }

            // Linear scan for the first bound not below the value: with bounds 10, 20, 30, a value
            // of 15 gets the second brush, 10 gets the first, and 35 gets DefaultBrush.
            var comparer = Comparer<T>.Default;
            for (var i = 0; i < _valueBrushes.Count; i++)
            {
                if (comparer.Compare(value, _valueBrushes[i].Item1) <= 0)
                {
                    return _valueBrushes[i].Item2;
                }
            }

            return DefaultBrush;
        }
    }

}
