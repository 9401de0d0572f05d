using System;

namespace DataAccess
{
    /// <summary>
    /// Compares a QC metric with a threshold using the threshold's operand.
    /// </summary>
    public static class DataComparison
    {
        /// <summary>
        /// True when "value operand threshold" holds, for example 0.97 "≥" 0.95. The operands are
        /// those of the threshold files: &lt;, &gt;, =, ≤, ≥, ≠ (also written &lt;=, &gt;=, !=); a
        /// missing operand means ≥, the threshold default. min and max are the range the threshold
        /// value may be set to, which the settings editor enforces; they do not change the result.
        /// NaN on either side never passes.
        /// </summary>
        public static bool CompareThreshold(float value, float threshold, string operand, float min, float max)
        {
            switch (string.IsNullOrWhiteSpace(operand) ? "≥" : operand.Trim())
            {
                case "<":
                    return value < threshold;
                case ">":
                    return value > threshold;
                case "=":
                case "==":
                    return value == threshold;
                case "≤":
                case "<=":
                    return value <= threshold;
                case "≥":
                case ">=":
                    return value >= threshold;
                case "≠":
                case "!=":
                    return !float.IsNaN(value) && !float.IsNaN(threshold) && value != threshold;
                default:
                    throw new ArgumentException("Unknown threshold operand: " + operand, nameof(operand));
            }
        }
    }
}
