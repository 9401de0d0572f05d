/*
 * The class holds one column's saved layout: key, order, width, visibility, sort and filter mode.
 * ToString and Parse turn it into a backslash-separated string and back. The fixed en-US culture
 * makes order indexes and widths format and parse the same way on any machine, so a decimal width
 * is never written with a comma.
 */
using System;
using System.Globalization;

namespace AGATHA_ResultViews.Table
{
    public class ColumnSetting
    {
        private static readonly CultureInfo _culture = CultureInfo.CreateSpecificCulture("en-US");

        public string ColumnKey { get; private set; }
        public int ColumnOrderIndex { get; internal set; }
        public double ColumnWidth { get; internal set; }
        public bool IsVisible { get; internal set; }
        public ColumnSortDirection SortDirection { get; private set; }
        public ColumnFilterMode FilterMode { get; private set; }

        public ColumnSetting(ColumnVM col)
            : this(col.ColumnKey, col.ColumnOrderIndex, col.ColumnWidth, col.IsVisible, col.SortDirection, col.FilterMode)
        {
        }

        public ColumnSetting(string columnKey, int columnOrderIndex, double columnWidth, bool isVisible, ColumnSortDirection sortDirection, ColumnFilterMode filterMode)
        {
            ColumnKey = columnKey;
            ColumnOrderIndex = columnOrderIndex;
            ColumnWidth = columnWidth;
            IsVisible = isVisible;
            SortDirection = sortDirection;
            FilterMode = filterMode;
        }

        /// <summary>
        /// For example, CN_Region, order 2, width 150.5, visible, Ascending and Or give
        /// "CN_Region\2\150.5\True\Ascending\Or".
        /// </summary>
        public override string ToString() => $"{ColumnKey}\\{ColumnOrderIndex.ToString(_culture)}\\{ColumnWidth.ToString(_culture)}\\{IsVisible}\\{SortDirection}\\{FilterMode}";

        /// <summary>
        /// Parse expects the six fields in ToString's order. A backslash inside the key would shift
        /// every later field. bool.Parse and Enum.Parse accept the names that ToString writes.
        /// </summary>
        public static ColumnSetting Parse(string s)
        {
            var record = s.Split(new[] { '\\' });
            return new ColumnSetting(
                            record[0],
            int.Parse(record[1], _culture),
            double.Parse(record[2], _culture),
            bool.Parse(record[3]),
            (ColumnSortDirection)Enum.Parse(typeof(ColumnSortDirection), record[4]),
            (ColumnFilterMode)Enum.Parse(typeof(ColumnFilterMode), record[5]));
        }
    }
}
