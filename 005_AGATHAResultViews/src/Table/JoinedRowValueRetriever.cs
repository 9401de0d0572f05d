using System;
using System.Collections.Generic;
using System.Linq;
using AGATHA_Resources;
using AGATHA_ResultViews.Table.Row;

namespace AGATHA_ResultViews.Table
{
    /// <summary>
    /// Represents a value retreiver that obtains a value from a row
    /// joined to another table by a certain value.
    /// </summary>
    /// <typeparam name="T">The type of the value</typeparam>
    public class JoinedRowValueRetriever<T> : IValueRetriever<T>
    {
        private readonly IEnumerable<RowVM> _rows;
        private readonly IValueRetriever<string> _fkRetriever;
        private readonly IValueRetriever<T> _valueRetriever;

        public JoinedRowValueRetriever(IEnumerable<RowVM> rows, IValueRetriever<string> fkRetriever, IValueRetriever<T> valueRetriever)
        {
            _rows = rows;
            _fkRetriever = fkRetriever;
            _valueRetriever = valueRetriever;
        }

        /// <summary>
        /// Reads the key from the row and returns the value of the first row whose ID equals it, or
        /// false if no row has that ID.
        /// </summary>
        public bool TryGetValue(RowVM row, out T value)
        {
            value = default(T);
            string fk;
            if (!_fkRetriever.TryGetValue(row, out fk))
            {
                return false;
            }
            // Reads the key once and returns false when the row has no key.
            // The == is string equality.
            RowVM joinedRow = _rows.FirstOrDefault(val => fk == val.ID);
            return !(joinedRow == null) && _valueRetriever.TryGetValue(joinedRow, out value);
        }

        private T2 GetValue<T2>(RowVM row, IValueRetriever<T2> retriever)
        {
            T2 value;
            if (!retriever.TryGetValue(row, out value))
            {
                throw new Exception("Unable to retrieve value from row");
            }
            return value;
        }
    }
}
