/*
 * Colors a cell by whether its value passes a threshold check: the converter asks an
 * IThresholdChecker for true, false or null and maps these to PassBrush, FailBrush and EmptyBrush.
 * The float checker compares against a fixed number with an operator chosen from a string. The
 * string checker matches a pass or fail word, and the color checker matches known colors. As in
 * the other converters, values starting with '#' bypass the checker and are painted in their own
 * color when valid and supported.
 */
using System;
using System.Linq;
using System.Windows.Media;
using AGATHA_ResultViews.Table.Row;
using DataAccess;

namespace AGATHA_ResultViews.Table.CellBackgroundConverter
{
    public class FloatThresholdChecker : IThresholdChecker<float>
    {
        private readonly float _threshold;
        private readonly FloatThresholdDelegate _thresholdDelegate;


        public FloatThresholdChecker(float threshold, string operrand)
        {
            _threshold = threshold;

            // Both the ASCII and the Unicode forms of the inclusive operators are accepted; any
            // other string falls back to greater than or equal.
            switch(operrand)
            {
                case ">=":
                case "≥":
                    _thresholdDelegate = GreaterThanOrEqualTo;
                    break;
                case "<=":
                case "≤":
                    _thresholdDelegate = LessThanThanOrEqualTo;
                    break;
                case "<":
                    _thresholdDelegate = LessThan;
                    break;
                // '=' and '!=' use exact float equality, so a value that differs in the last bit
                // does not count as equal.
                case "=":
                    _thresholdDelegate = Equal;
                    break;
                case "!=":
                    _thresholdDelegate = NotEqual;
                    break;
                default:
                    _thresholdDelegate = GreaterThanOrEqualTo;
                    break;
            }
        }

        public bool? PassThreshold(float value)
        {
            // NaN yields null, which the converter paints with EmptyBrush rather than as pass or
            // fail.
            if (float.IsNaN(value)) return null;

            return _thresholdDelegate(value, _threshold);
        }

        private static bool GreaterThanOrEqualTo(float value, float threshold)
        {
            return value >= threshold;
        }

        private static bool GreaterThan(float value, float threshold)
        {
            return value > threshold;
        }
        private static bool LessThanThanOrEqualTo(float value, float threshold)
        {
            return value <= threshold;
        }
        private static bool LessThan(float value, float threshold)
        {
            return value < threshold;
        }

        private static bool Equal(float value, float threshold)
        {
            return value == threshold;
        }

        private static bool NotEqual(float value, float threshold)
        {
            return value != threshold;
        }

        private delegate bool FloatThresholdDelegate(float value, float threshold);
    }

    public class StringThresholdChecker : IThresholdChecker<String>
    {
        private readonly String _passString;
        private readonly String _failString;

        public StringThresholdChecker(String passString, String failString)
        {
            _passString = passString;
            _failString = failString;
        }

        public bool? PassThreshold(String value)
        {
            // Both matches ignore case. The pass word is checked first, so it wins if the two
            // words are the same, and any other value gives null.
            if (_passString.Equals(value, StringComparison.OrdinalIgnoreCase))
                return true;
            else if (_failString.Equals(value, StringComparison.OrdinalIgnoreCase))
                return false;
            else return null;
        }
    }

    public class ColorThresholdChecker : IThresholdChecker<String>
    {

        private readonly Color[] _supporteColors;
        public ColorThresholdChecker(Color[] supporteColors)
        {
            _supporteColors = supporteColors;
        }

        public bool? PassThreshold(String value)
        {
            // Compares against each color's ToString form, which in WPF is '#AARRGGBB', with
            // case-sensitive ordinal equality; the result is true or false, never null, and false
            // for an empty array.
            return _supporteColors.Any(color => color.ToString().Equals(value)); 
        }
    }
    public class ThresholdHighlightConverter<T> : CellBackgroundConverter
    {
        private readonly IValueRetriever<T> _valueRetriever;
        private readonly IThresholdChecker<T> _thresholdChecker;

        /// <summary>
        /// Defaults are transparent for pass, empty and user, and red for fail; each setter freezes
        /// the brush when it can.
        /// </summary>
        private Brush _passBrush = Brushes.Transparent;
        public Brush PassBrush
        {
            get { return _passBrush; }
            set
            {
                _passBrush = value;
                if (_passBrush != null && _passBrush.CanFreeze)
                    _passBrush.Freeze();
            }
        }

        private Brush _failBrush = Brushes.Red;
        public Brush FailBrush
        {
            get { return _failBrush; }
            set
            {
                _failBrush = value;
                if (_failBrush != null && _failBrush.CanFreeze)
                    _failBrush.Freeze();
            }
        }

        private Brush _emptyBrush = Brushes.Transparent;
        public Brush EmptyBrush
        {
            get { return _emptyBrush; }
            set
            {
                _emptyBrush = value;
                if (_emptyBrush != null && _emptyBrush.CanFreeze)
                    _emptyBrush.Freeze();
            }
        }

        private Brush _userBrush = Brushes.Transparent;
        public Brush UserBrush
        {
            get { return _userBrush; }
            set
            {
                _userBrush = value;
                if (_userBrush != null && _userBrush.CanFreeze)
                    _userBrush.Freeze();
            }
        }

        public ThresholdHighlightConverter(IValueRetriever<T> valueRetriever, IThresholdChecker<T> thresholdChecker)
        {
            _valueRetriever = valueRetriever;
            _thresholdChecker = thresholdChecker;
        }

        protected override Brush GetBrush(RowVM row)
        {
            T value;
            if (!_valueRetriever.TryGetValue(row, out value))
            {
                return _emptyBrush;
            }
            
            if(value!= null && value.ToString().StartsWith("#"))
            {
                if (!Utils.IsValidHexColor(value.ToString()) || !Utils.IsSupportedColor(value.ToString()))
                {
                    return _emptyBrush;
                }
                else
                {
                    // The new brush is stored in _userBrush directly, replacing whatever UserBrush
                    // held, and is not frozen.
                    _userBrush = new SolidColorBrush(Utils.GetColorByHexValue(value.ToString()));
                    return _userBrush;
                }
            }

            // The checker is called before the null test, so it must accept a null value; an empty
            // string or an undecided result both give EmptyBrush.
            var result = _thresholdChecker.PassThreshold(value);

            if (value == null || value.Equals(string.Empty) || !result.HasValue)
            {
                return _emptyBrush;
            }
            
            if (result.HasValue)
            {
                return result.Value ? _passBrush : _failBrush;
            }

            return _emptyBrush;
        }
    }
}
