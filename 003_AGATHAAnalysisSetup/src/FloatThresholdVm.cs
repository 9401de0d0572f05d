/*
 * Checks a numeric threshold's text. After the base checks pass, the text must parse as an
 * invariant-culture float that lies within Min and Max, both included.
 */
using System;
using System.Globalization;
using DataAccess;
using AGATHA_Resources;

namespace AGATHA_AnalysisSetup
{
    /// <summary>
    /// A numeric ("float") threshold; the value must lie within the inclusive min/max bounds.
    /// </summary>
    public class FloatThresholdVm : ThresholdBaseVm
    {
        public FloatThresholdVm(Threshold threshold, ViewProperty<bool> showAdvanced, Action<ThresholdBaseVm> valueChanged, string stepName)
            : base(threshold, showAdvanced, valueChanged, stepName)
        {
        }

        public string Operand => Threshold.Operand;

        protected override string Validate()
        {
            var error = base.Validate();
            // A blank value is left to the base check, so the base result is returned unchanged.
            if (error != null || string.IsNullOrWhiteSpace(CurrentValue)) return error;

            float value;
            if (!float.TryParse(CurrentValue, NumberStyles.Float, CultureInfo.InvariantCulture, out value))
                return "'" + Display + "' must be a number.";
            // The range test is written negated so that NaN, which fails every comparison, is also
            // rejected. With Min 0 and Max 1, "1" passes and "1.5" fails.
            if (!(value >= Threshold.Min && value <= Threshold.Max))
                return "'" + Display + "' must be between " + Threshold.Min.ToString(CultureInfo.InvariantCulture) +
                       " and " + Threshold.Max.ToString(CultureInfo.InvariantCulture) + ".";
            return null;
        }
    }
}
