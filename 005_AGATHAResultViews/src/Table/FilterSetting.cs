/*
 * The class holds one column filter: key, filter type, selected mode and filter text. ToString
 * writes these as a backslash-separated string with the filter text in double quotes, and Parse
 * splits that string with Utils.ParseLine.
 */
using AGATHA_Library;

namespace AGATHA_ResultViews.Table
{
    public class FilterSetting
    {
        public string ColumnKey { get; private set; }
        public string FilterType { get; private set; }
        public string FilterString { get; private set; }
        public string SelectedMode { get; private set; }

        public FilterSetting(string columnKey, string filterType, string selectedMode, string filterString)
        {
            ColumnKey = columnKey;
            FilterType = filterType;
            SelectedMode = selectedMode;
            FilterString = filterString;
        }

        /// <summary>
        /// For example, key K, type T, mode M and text S give K\T\M\"S".
        /// </summary>
        public override string ToString() => $"{ColumnKey}\\{FilterType}\\{SelectedMode}\\\"{FilterString}\"";

        public static FilterSetting Parse(string s)
        {
            var splitted = Utils.ParseLine(s, '\\');
            // Fields are taken in ToString's order, which matches the constructor's parameter
            // order: key, type, mode, text.
            return new FilterSetting(splitted[0], splitted[1], splitted[2], splitted[3]);
        }
    }
}
