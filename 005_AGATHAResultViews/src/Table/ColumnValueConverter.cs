/*
 * Converts column values from double, int or long to float, and from int to long, so that a
 * retriever of one type can feed a column of another.
 */
using System;

namespace AGATHA_ResultViews.Table
{
    internal class ColumnFloatConverter : IColumnValueConverter<float, double>, IColumnValueConverter<float, int>,	IColumnValueConverter<float, long>
    {
        public float Convert(double value)
        {
            return System.Convert.ToSingle(value);
        }

        public float Convert(int value)
        {
            return System.Convert.ToSingle(value);
        }

        public float Convert(long value)
        {
            // Large values may not be exact in float: an int or long of 16777217 becomes 16777216.
            return System.Convert.ToSingle(value);
        }
    }

    internal class ColumnLongConverter : IColumnValueConverter<long, int>
    {
        public long Convert(int value)
        {
            return value;
        }		
    }    
}
