/*
 * Orders column-picker entries, each a pair of label and column. Entries with no column sort
 * first, then visible columns before hidden ones, and within each group by ColumnOrderIndex.
 */
using System;
using System.Collections;
using AGATHA_ResultViews.Table.Column;

namespace AGATHA_ResultViews.Common
{
    class ColumnPickerSorter : IComparer
    {
        public int Compare(object x, object y)
        {
            Tuple<string, ColumnVM> i2 = y as Tuple<string, ColumnVM>;

            if (!(x is Tuple<string, ColumnVM> i1) || i1.Item2 == null)
            {
                if (y == null || i2.Item2 == null)
                    return 0;
                return -1;
            }

            if (y == null || i2.Item2 == null)
                return 1;


            ColumnVM item1 = i1.Item2;
            ColumnVM item2 = i2.Item2;

            if (item1.IsVisible != item2.IsVisible)
            {
                // Negated so that visible sorts first: true.CompareTo(false) is 1, which becomes
                // -1.
                return -item1.IsVisible.CompareTo(item2.IsVisible);
            }

            return item1.ColumnOrderIndex.CompareTo(item2.ColumnOrderIndex);
        }
    }
}
