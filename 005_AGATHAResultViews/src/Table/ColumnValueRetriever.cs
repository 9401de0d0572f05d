using AGATHA_ResultViews.Table.Row;

namespace AGATHA_ResultViews.Table
{
    /// <summary>
    /// Reads a column value from the column's array at the row's index. A row outside the array,
    /// or a missing (null) value, has no value.
    /// </summary>
    internal class ColumnValueRetriever<T> : IValueRetriever<T>
    {
        private readonly T[] _values;

        public ColumnValueRetriever(T[] values)
        {
            _values = values;
        }

        public bool TryGetValue(RowVM row, out T value)
        {
            if (_values == null || row.RowIndex < 0 || row.RowIndex >= _values.Length)
            {
                value = default(T);
                return false;
            }
            value = _values[row.RowIndex];
            return value != null;
        }
    }

    /// <summary>
    /// Reads a column value only where the parallel hasValues array says the row has one.
    /// </summary>
    internal class NullableColumnValueRetriever<T> : IValueRetriever<T>
    {
        private readonly T[] _values;
        private readonly bool[] _hasValues;

        public NullableColumnValueRetriever(T[] values, bool[] hasValues)
        {
            _values = values;
            _hasValues = hasValues;
        }

        public bool TryGetValue(RowVM row, out T value)
        {
            if (_values == null || row.RowIndex < 0 || row.RowIndex >= _values.Length
                || (_hasValues != null && (row.RowIndex >= _hasValues.Length || !_hasValues[row.RowIndex])))
            {
                value = default(T);
                return false;
            }
            value = _values[row.RowIndex];
            return true;
        }
    }
}
