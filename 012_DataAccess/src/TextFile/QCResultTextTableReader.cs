/*
 * Reads a QC result table keyed by the cel_files column and shapes its columns for display. Each
 * header goes through CreateColumn. A fixed set of metric headers becomes float columns with a
 * StringToFloatConverter, axiom_dishqc_DQC becomes a float column whose converter is built with
 * the argument 5, and everything else stays a string. Display names come from
 * GetColumnDisplayName, which strips one known prefix through TrimStartString or else applies
 * Utils.ReplaceGenderText. Row IDs have each backslash-hash pair turned into a plain hash before
 * the base class builds the row.
 */
using DataAccess.Interfaces;
using System;

namespace DataAccess.TextFile
{
    public class QCResultTextTableReader : TextTableReader, IQCResultTextTableReader
    {
        public QCResultTextTableReader()
        {
            IDColumnName = "cel_files";
        }

        protected override TextTableColumn CreateColumn(string name, int columnIndex, int textColumnIndex)
        {
            // All listed names match ignoring case except reagent_discrimination_value, which uses
            // the default Equals and so must match exactly. Float and string columns pass their
            // name through Utils.ReplaceGenderText, while axiom_dishqc_DQC keeps its raw name. For
            // axiom_signal_contrast_AT_B the column name is ReplaceGenderText of the header and
            // the display name is AT_B.
            if (name.Equals("axiom_signal_contrast_AT_B_IQR", StringComparison.OrdinalIgnoreCase) ||
                name.Equals("axiom_signal_contrast_AT_B", StringComparison.OrdinalIgnoreCase) ||
                name.Equals("axiom_signal_contrast_AT_FLD", StringComparison.OrdinalIgnoreCase) ||
                name.Equals("axiom_signal_contrast_AT_B_MQR", StringComparison.OrdinalIgnoreCase) ||
                name.Equals("axiom_signal_contrast_AT_MLD", StringComparison.OrdinalIgnoreCase) ||
                name.Equals("axiom_signal_contrast_AT_S_MQR", StringComparison.OrdinalIgnoreCase) ||
                name.Equals("axiom_signal_contrast_GC_B_MQR", StringComparison.OrdinalIgnoreCase) ||
                name.Equals("axiom_signal_contrast_GC_MLD", StringComparison.OrdinalIgnoreCase) ||
                name.Equals("axiom_signal_contrast_GC_S_MQR", StringComparison.OrdinalIgnoreCase) ||
                name.Equals("axiom_signal_contrast_AT_SBR", StringComparison.OrdinalIgnoreCase) ||
                name.Equals("axiom_signal_contrast_AT_S_IQR", StringComparison.OrdinalIgnoreCase) ||
                name.Equals("axiom_signal_contrast_AT_S", StringComparison.OrdinalIgnoreCase) ||
                name.Equals("axiom_signal_contrast_A_signal_mean", StringComparison.OrdinalIgnoreCase) ||
                name.Equals("axiom_signal_contrast_C_signal_mean", StringComparison.OrdinalIgnoreCase) ||
                name.Equals("axiom_signal_contrast_GC_B_IQR", StringComparison.OrdinalIgnoreCase) ||
                name.Equals("axiom_signal_contrast_GC_B", StringComparison.OrdinalIgnoreCase) ||
                name.Equals("axiom_signal_contrast_GC_FLD", StringComparison.OrdinalIgnoreCase) ||
                name.Equals("axiom_signal_contrast_GC_SBR", StringComparison.OrdinalIgnoreCase) ||
                name.Equals("axiom_signal_contrast_GC_S_IQR", StringComparison.OrdinalIgnoreCase) ||
                name.Equals("axiom_signal_contrast_GC_S", StringComparison.OrdinalIgnoreCase) ||
                name.Equals("axiom_signal_contrast_G_signal_mean", StringComparison.OrdinalIgnoreCase) ||
                name.Equals("axiom_signal_contrast_T_signal_mean", StringComparison.OrdinalIgnoreCase) ||
                name.Equals("axiom_dishqc_log_diff_qc", StringComparison.OrdinalIgnoreCase) ||
                name.Equals("saturation_GC", StringComparison.OrdinalIgnoreCase) ||
                name.Equals("saturation_AT", StringComparison.OrdinalIgnoreCase) ||
                name.Equals("axiom_varscore_CV_GC", StringComparison.OrdinalIgnoreCase) ||
                name.Equals("axiom_varscore_CV_AT", StringComparison.OrdinalIgnoreCase) ||
                name.Equals("cn-probe-chrXY-ratio_gender_meanX", StringComparison.OrdinalIgnoreCase) ||
                name.Equals("cn-probe-chrXY-ratio_gender_meanY", StringComparison.OrdinalIgnoreCase) ||
                name.Equals("cn-probe-chrXY-ratio_gender_ratio", StringComparison.OrdinalIgnoreCase) ||
                name.Equals("cn-probe-chrZW-ratio_gender_meanZ", StringComparison.OrdinalIgnoreCase) ||
                name.Equals("cn-probe-chrZW-ratio_gender_meanW", StringComparison.OrdinalIgnoreCase) ||
                name.Equals("cn-probe-chrZW-ratio_gender_ratio", StringComparison.OrdinalIgnoreCase) ||
                name.Equals("reagent_discrimination_value"))
                return new TextTableColumn(Utils.ReplaceGenderText(name), typeof(float), columnIndex, textColumnIndex, GetColumnDisplayName(name), new StringToFloatConverter());
            else if (name.Equals("axiom_dishqc_DQC", StringComparison.OrdinalIgnoreCase))
                return new TextTableColumn(name, typeof(float), columnIndex, textColumnIndex, GetColumnDisplayName(name), new StringToFloatConverter(5));
            else
                return new TextTableColumn(Utils.ReplaceGenderText(name), typeof(string), columnIndex, textColumnIndex, GetColumnDisplayName(name));
        }

        /// <summary>
        /// Rewrites every backslash-hash pair in the ID to a single hash, so an ID read as a\#1 is
        /// stored as a#1. The values and row index are passed on unchanged.
        /// </summary>
        protected override TextTableRow CreateRow(string id, object[] valueObjs, int rowIndex)
        {
            var newID = id.Replace("\\#", "#");
            return base.CreateRow(newID, valueObjs, rowIndex);
        }

        /// <summary>
        /// Tries axiom_signal_contrast_, axiom_dishqc_ and axiom_varscore_ in that order and
        /// returns the remainder after the first match, so axiom_varscore_CV_GC gives CV_GC. A
        /// stripped name is returned without Utils.ReplaceGenderText; only names with none of these
        /// prefixes go through it.
        /// </summary>
        private string GetColumnDisplayName(string name)
        {
            string newName;
            if (TrimStartString(name, "axiom_signal_contrast_", out newName))
                return newName;
            if (TrimStartString(name, "axiom_dishqc_", out newName))
                return newName;
            if (TrimStartString(name, "axiom_varscore_", out newName))
                return newName;

            return Utils.ReplaceGenderText(name);
        }

        /// <summary>
        /// The prefix test ignores case, and the cut is by prefix length, so the remainder keeps
        /// the header's own casing: AXIOM_DISHQC_DQC with the 13-character prefix axiom_dishqc_
        /// yields DQC. On no match newString is the input unchanged and false is returned.
        /// </summary>
        private bool TrimStartString(string name, string textToTrim, out string newString)
        {
            if (name.StartsWith(textToTrim, StringComparison.OrdinalIgnoreCase))
            {
                newString = name.Substring(textToTrim.Length);
                return true;
            }
            else
            {
                newString = name;
                return false;
            }
        }
    }
}
