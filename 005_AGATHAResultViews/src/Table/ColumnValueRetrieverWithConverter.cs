/*
 * Adapts a retriever of one value type to another. It asks the wrapped retriever for a T2 and
 * passes any value found through the converter to yield a T1.
 */
using AGATHA_ResultViews.Table.Row;

namespace AGATHA_ResultViews.Table
{
    internal class ColumnValueRetrieverWithConverter<T1, T2> : IValueRetriever<T1>
    {
        private readonly IColumnValueConverter<T1, T2> _converter;
        private readonly IValueRetriever<T2> _retriever;
        
        public ColumnValueRetrieverWithConverter(IValueRetriever<T2> retriever, IColumnValueConverter<T1, T2> converter)
        {
            _converter = converter;
            _retriever = retriever;
        }

        public bool TryGetValue(RowVM row, out T1 value)
        {
            T2 value2;
            if (_retriever.TryGetValue(row, out value2))
            {
                value = _converter.Convert(value2);
                return true;
            }
            // When the inner retriever finds nothing, the converter is never called and false
            // comes back with the default of T1.
            value = default(T1);
            return false;
        }
    }
}
