/*
 * Tests a float against a fixed threshold with a comparison chosen once, in the constructor, from
 * an operator string. PassThreshold then returns the comparison's result, or null for NaN so
 * callers can treat the value as empty rather than failing.
 */
namespace AGATHA_ResultViews.Table
{
    public class FloatThresholdChecker : IThresholdChecker<float>
    {
        private readonly float _threshold;
        private readonly FloatThresholdDelegate _thresholdDelegate;
        /// <summary>
        /// Signature shared by the comparison helpers below; the constructor stores one of them and
        /// PassThreshold calls it with the stored threshold.
        /// </summary>
        private delegate bool FloatThresholdDelegate(float value, float threshold);

        public FloatThresholdChecker(float threshold, string operrand)
        {
            _threshold = threshold;
            // The ASCII and Unicode forms of an operator map to the same helper, so ">=" and "≥"
            // behave alike.
            switch (operrand)
            {
                case ">=":
                    _thresholdDelegate = GreaterThanOrEqualTo;
                    break;
                case "≥":
                    _thresholdDelegate = GreaterThanOrEqualTo;
                    break;
                case ">":
                    _thresholdDelegate = GreaterThan;
                    break;
                case "<=":
                    _thresholdDelegate = LessThanThanOrEqualTo;
                    break;
                case "≤":
                    _thresholdDelegate = LessThanThanOrEqualTo;
                    break;
                case "<":
                    _thresholdDelegate = LessThan;
                    break;
                case "=":
                    _thresholdDelegate = Equal;
                    break;
                case "!=":
                    _thresholdDelegate = NotEqual;
                    break;
                // Any unrecognised operator, including null or a reversed form such as "=>", falls
                // back to >=.
                default:
                    _thresholdDelegate = GreaterThanOrEqualTo;
                    break;
            }
           
        }

        public bool? PassThreshold(float value)
        {
            // NaN is checked first because every comparison with NaN is false, and NaN !=
            // threshold is true, so the delegate would give a misleading pass or fail.
            if (float.IsNaN(value))
            {
                return null;
            }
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
            // Exact float equality: the value must match the threshold bit for bit in value, with
            // no tolerance.
            return value == threshold;
        }

        private static bool NotEqual(float value, float threshold)
        {
            return value != threshold;
        }
    }
}
