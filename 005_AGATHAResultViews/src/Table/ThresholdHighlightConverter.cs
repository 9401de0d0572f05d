/*
 * Colours a cell by the pass or fail verdict of an IThresholdChecker on the row's retrieved value,
 * using four brushes that are frozen when set through their properties. A missing, null or empty
 * value, or a null verdict, gets EmptyBrush; true gets PassBrush and false gets FailBrush. A value
 * whose text starts with "#" skips the checker and is drawn in its own colour when it is a valid,
 * supported hex colour.
 */
using System.Windows.Media;
using AGATHA_Library;

namespace AGATHA_ResultViews.Table
{
    public class ThresholdHighlightConverter<T> : CellBackgroundConverter
    {
        private readonly IValueRetriever<T> _valueRetriever;
        private readonly IThresholdChecker<T> _thresholdChecker;

        public Brush PassBrush
        {
            get => _passBrush;
            set
            {
                _passBrush = value;
                if (_passBrush != null && _passBrush.CanFreeze)
                {
                   _passBrush.Freeze();
                }
            }
        }

        public Brush FailBrush
        {
            get => _failBrush;
            set
            {
                _failBrush = value;
                if (_failBrush != null && _failBrush.CanFreeze)
                {
                    _failBrush.Freeze();
                }
            }
        }

        public Brush EmptyBrush
        {
            get => _emptyBrush;
            set
            {
                _emptyBrush = value;
                if (_emptyBrush != null && _emptyBrush.CanFreeze)
                {
                    _emptyBrush.Freeze();
                }
            }
        }

        public Brush UserBrush
        {
            get => _userBrush;
            set
            {
                _userBrush = value;
                if (_userBrush != null && _userBrush.CanFreeze)
                {
                    _userBrush.Freeze();
                }
            }
        }

        /// <summary>
        /// By default only failures are visible, as red; the other states stay transparent.
        /// </summary>
        private Brush _passBrush = Brushes.Transparent;
        private Brush _failBrush = Brushes.Red;
        private Brush _emptyBrush = Brushes.Transparent;
        private Brush _userBrush = Brushes.Transparent;

        public ThresholdHighlightConverter(IValueRetriever<T> valueRetriever,
            IThresholdChecker<T> thresholdChecker)
        {
            _valueRetriever = valueRetriever;
            _thresholdChecker = thresholdChecker;
        }

        protected override Brush GetBrush(RowVM row)
        {
            const bool pass = true;

            // A row with no value for this column shows EmptyBrush.
            if (!_valueRetriever.TryGetValue(row, out var value))
            {
                return _emptyBrush;
            }

            // A valid, supported hex colour is stored in the user brush field without going
            // through the freezing setter, and it replaces the previous one on each such row.
            if (value != null && (value.ToString().StartsWith("#")))
            {
                if (!AGATHA_Library.Utils.IsValidHexColor(value.ToString())
                    || !AGATHA_Library.Utils.IsSupportedColor(value.ToString()))
                    return _emptyBrush;
                var color = Utils.GetColorByHexValue(value.ToString());
                _userBrush = new SolidColorBrush(color);

                return _userBrush;
            }

            // The checker runs before the null and empty checks below, so it must accept null and
            // empty input; StringThresholdChecker, for example, returns null for them.
            var passThreshold = _thresholdChecker.PassThreshold(value);

            // The empty-string test can only match string values; a float 0, for instance, is not
            // treated as empty here.
            if (value == null || value.Equals(string.Empty) || passThreshold == null)
            {
                return _emptyBrush;
            }
            if (passThreshold.HasValue)
            {
                // For example, FloatThresholdChecker(5, ">=") gives true for 7, so PassBrush,
                // false for 3, so FailBrush (red by default), and null for NaN, which was already
                // sent to EmptyBrush above.
                if (passThreshold.GetValueOrDefault() == pass)
                {
                    return _passBrush;
                }
                return _failBrush;
            }
            return _emptyBrush;
        }
    }
}
