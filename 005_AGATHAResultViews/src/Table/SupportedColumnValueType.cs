/*
 * Value types a table column can hold: string, float, double, bool, int and long.
 */
using System;
using AGATHA_Library;
using AGATHA_ResultViews.Common;

namespace AGATHA_ResultViews.Table
{
    public enum SupportedColumnValueType
    {
        String,
        Float,
        Double,
        Bool,
        Int,
        Long
    }
}
