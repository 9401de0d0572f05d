/*
 * Holds one column filter as plain strings that can be saved and restored. CreateFilterSetting
 * builds a setting from a live filter view model, and ToString writes it as backslash-separated
 * fields. Parse reads those fields back, and CreateFilterVM turns the setting into a new view
 * model for a column. Numbers are stored in en-US form and shown to the user in the current
 * culture. The type constants tie each stored type string to one filter view model class.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using AGATHA_ResultViews.Table.Column;
using DataAccess.Services;

namespace AGATHA_ResultViews.Table.Filter
{
    public class FilterSetting
    {        
        public const string StringType = "string";
        public const string NumberType = "number";
        public const string ProbesetType = "probeset";
        public const string SingleColumnFilterFileType = "single_column_filter_file";
        public const string FilterFileType = "filter_file";

        public string ColumnKey { get; private set; }
        public string FilterType { get; private set; }
        public string FilterString { get; private set; }
        public string SelectedMode { get; private set; }
        public string FilterFilePath { get; private set; }

        public FilterSetting(string columnKey, string filterType, string selectedMode, string filterString, string filterFilePath)
        {
            ColumnKey = columnKey;            
            FilterType = filterType;
            SelectedMode = selectedMode;
            FilterString = filterString;
            FilterFilePath = filterFilePath;
        }

        /// <summary>
        /// Fields are joined with backslashes, and the last two are wrapped in double quotes. For
        /// example, key c1, type number, mode &gt; and filter 1.5 with no path give
        /// c1\number\&gt;\"1.5"\"".
        /// </summary>
        public override string ToString()
        {
            return ColumnKey + @"\" + FilterType + @"\" + SelectedMode + @"\""" + FilterString + @"""\""" + FilterFilePath + @"""";
        }

        public FilterVM CreateFilterVM(ColumnVM col, IAnalysisResult analysisResult, IDialogService dialogService)
        {
            // The saved filter string is read as en-US, so "1.5" parses the same on every machine.
            // ToString() then renders it in the current culture for editing.
            var ec = CultureInfo.CreateSpecificCulture("en-US");

            // A string filter needs a non-numeric column and a non-blank filter string, while a
            // number filter needs a numeric column. A type that doesn't fit its column, or an
            // unknown type, falls through to null.
            if (FilterType == StringType && !col.IsNumericColumn && !String.IsNullOrWhiteSpace(FilterString))
            {
                return new StringFilterVM(dialogService, SelectedMode, FilterString);
            }
            else if (FilterType == NumberType && col.IsNumericColumn)
            {
                var filter = new NumberFilterVM(col.ValueType);
                filter.SelectedMode = SelectedMode;

                string filterStr;
                switch (col.ValueType)
                {
                    case SupportedColumnValueType.Float:
                        filterStr = Single.Parse(FilterString, ec).ToString();
                        break;
                    case SupportedColumnValueType.Double:
                        filterStr = Double.Parse(FilterString, ec).ToString();
                        break;
                    case SupportedColumnValueType.Int:
                        filterStr = Int32.Parse(FilterString, ec).ToString();
                        break;
                    case SupportedColumnValueType.Long:
                        filterStr = Int64.Parse(FilterString, ec).ToString();
                        break;
                    // Numeric column types other than the four handled here leave the filter
                    // string empty.
                    default:
                        filterStr = String.Empty;
                        break;
                }

                filter.FilterString = filterStr;
                return filter;
            }
            else if (FilterType == ProbesetType)
            {
                return new ProbesetFilterVM(analysisResult, dialogService, SelectedMode, FilterString);
            }
            else if (FilterType == SingleColumnFilterFileType)
            {
                return new SingleColumnFilterFileVM(analysisResult, dialogService, col.ColumnName, SelectedMode, FilterString, FilterFilePath);
            }
            else if (FilterType == FilterFileType)
            {
                return new FilterFileVM(analysisResult, dialogService, col.ColumnName, SelectedMode, FilterString, FilterFilePath);
            }
            else
            {
                return null;
            }
        }

        public static FilterSetting CreateFilterSetting(ColumnVM col, FilterVM filter)
        {
            // This is the reverse of CreateFilterVM: the live string is parsed in the current
            // culture and written in en-US. A German "1,5" is therefore stored as "1.5".
            var ec = CultureInfo.CreateSpecificCulture("en-US");
            
            if (filter.IsValid)
            {
                string filterStr;
                switch (col.ValueType)
                {
                    case SupportedColumnValueType.Float:
                        var singleV = Single.Parse(filter.FilterString);
                        filterStr = singleV.ToString(ec);
                        break;
                    case SupportedColumnValueType.Double:
                        var doubleV = Double.Parse(filter.FilterString);
                        filterStr = doubleV.ToString(ec);
                        break;
                    case SupportedColumnValueType.Int:
                        var intV = Int32.Parse(filter.FilterString);
                        filterStr = intV.ToString(ec);
                        break;
                    // Every other value type, text columns included, keeps the string exactly as
                    // typed.
                    default:
                        filterStr = filter.FilterString;
                        break;
                }

                string filterFilePath = null;
                string filterType;
                // Only the two file-based filters carry a path. Any view model type not listed
                // here throws.
                if (filter is ProbesetFilterVM)
                {
                    filterType = FilterSetting.ProbesetType;
                }
                else if (filter is SingleColumnFilterFileVM)
                {
                    filterType = FilterSetting.SingleColumnFilterFileType;
                    filterFilePath = ((SingleColumnFilterFileVM)filter).FilterFilePath;
                }
                else if (filter is FilterFileVM)
                {
                    filterType = FilterSetting.FilterFileType;
                    filterFilePath = ((FilterFileVM)filter).FilterFilePath;
                }
                else if (filter is StringFilterVM)
                {
                    filterType = FilterSetting.StringType;
                }
                else if (filter is NumberFilterVM)
                {
                    filterType = FilterSetting.NumberType;
                }
                else
                {
                    throw new NotSupportedException("Unknown Filter Type " + filter.GetType().FullName);
                }

                return new FilterSetting(col.ColumnKey, filterType, filter.SelectedMode, filterStr, filterFilePath);
            }
            // An invalid filter yields no setting at all.
            return null;
        }

        /// <summary>
        /// Splits the line on backslashes with ParseLine. Four parts mean no file path was stored,
        /// so the path stays null; otherwise the fifth part is the path.
        /// </summary>
        public static FilterSetting Parse(String s)
        {
            List<String> parts = DataAccess.Utils.ParseLine(s, '\\', false);
            if (parts.Count == 4)
                return new FilterSetting(parts[0], parts[1], parts[2], parts[3], null);
            else
                return new FilterSetting(parts[0], parts[1], parts[2], parts[3], parts[4]);
        }
    }
}
