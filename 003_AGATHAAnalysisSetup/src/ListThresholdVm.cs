/*
 * Checks that the text of a list threshold names only its options. The text is read as one trimmed
 * option or as comma-separated options, depending on the data type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DataAccess;
using AGATHA_Resources;

namespace AGATHA_AnalysisSetup
{
    /// <summary>
    /// A threshold chosen from the list of options: one option ("list-single") or several,
    /// separated by commas ("list-multi").
    /// </summary>
    public class ListThresholdVm : ThresholdBaseVm
    {
        public ListThresholdVm(Threshold threshold, ViewProperty<bool> showAdvanced, Action<ThresholdBaseVm> valueChanged, string stepName)
            : base(threshold, showAdvanced, valueChanged, stepName)
        {
        }

        public List<string> Options => Threshold.ListOptions ?? new List<string>();

        public bool IsMultiple => Threshold.DataType.Equals("list-multi", StringComparison.OrdinalIgnoreCase);

        protected override string Validate()
        {
            var error = base.Validate();
            // There is no membership check when the base reports an error, the value is blank, or
            // the threshold has no options.
            if (error != null || string.IsNullOrWhiteSpace(CurrentValue) || Threshold.ListOptions == null) return error;

            // In multi mode, empty pieces are dropped and each piece is trimmed, so "a, b," checks
            // "a" and "b".
            var values = IsMultiple
                ? CurrentValue.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(v => v.Trim())
                : new[] { CurrentValue.Trim() };
            // Matching is exact and case-sensitive, and only the first unknown entry is reported.
            var unknown = values.FirstOrDefault(v => !Options.Contains(v));
            return unknown == null ? null : "'" + unknown + "' is not an option of '" + Display + "'.";
        }
    }
}
