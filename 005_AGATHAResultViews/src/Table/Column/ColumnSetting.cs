/*
 * Holds one column's saved layout (key, position, width, visibility, sort and filter mode) and
 * turns it into a single backslash-separated line and back. ToString writes the six fields in a
 * fixed order and Parse reads them by position, so the two must change together. Numbers go
 * through a fixed en-US culture so the text reads back the same under any user locale.
 */
using System;
using System.Globalization;

namespace AGATHA_ResultViews.Table.Column
{
    public class ColumnSetting
    {
        public String ColumnKey { get; private set; }

        public int ColumnOrderIndex { get; internal set; }

        public double ColumnWidth { get; internal set; }

        public Boolean IsVisible { get; internal set; }

        public ColumnSortDirection SortDirection { get; private set; }

        public ColumnFilterMode FilterMode { get; private set; }

        /// <summary>
        /// A fixed culture keeps '.' as the decimal separator, so a width of 120.5 is written as
        /// "120.5" whatever the machine's regional settings are.
        /// </summary>
        private static readonly CultureInfo _culture = CultureInfo.CreateSpecificCulture("en-US");

        public ColumnSetting(ColumnVM col) :
            this(
            col.ColumnKey,
            col.ColumnOrderIndex,
            col.ColumnWidth,
            col.IsVisible,
            col.SortDirection,
            col.FilterMode
            )
        {

        }

        public ColumnSetting(string columnKey, int columnOrderIndex, double columnWidth, Boolean isVisible, ColumnSortDirection sortDirection, ColumnFilterMode filterMode)
        {
            ColumnKey = columnKey;
            ColumnOrderIndex = columnOrderIndex;
            ColumnWidth = columnWidth;
            IsVisible = isVisible;
            SortDirection = sortDirection;
            FilterMode = filterMode;
        }

        public override string ToString()
        {
            return string.Format("{0}\\{1}\\{2}\\{3}\\{4}\\{5}",
                ColumnKey,
                ColumnOrderIndex.ToString(_culture),
                ColumnWidth.ToString(_culture),
                IsVisible.ToString(),
                SortDirection.ToString(),
                FilterMode.ToString());
        }

        /// <summary>
        /// Fields are read by index. Fewer than six pieces throw IndexOutOfRangeException, extra
        /// pieces are ignored, and a backslash inside ColumnKey shifts every later field. Enum
        /// names must match exactly, because Enum.Parse is case-sensitive here.
        /// </summary>
        public static ColumnSetting Parse(string s)
        {
            string[] items = s.Split('\\');
            return new ColumnSetting(items[0],
                int.Parse(items[1], _culture),
                double.Parse(items[2], _culture),
                Boolean.Parse(items[3]),
                (ColumnSortDirection)Enum.Parse(typeof(ColumnSortDirection), items[4]),
                (ColumnFilterMode)Enum.Parse(typeof(ColumnFilterMode), items[5]));

        }
    }
}
