/*
 * Describes one column exposed by a table reader: name, display name, type, slot in a row's values
 * and an optional converter the reader applies while reading. It also reads that column's value
 * out of a row.
 */
using DataAccess.Interfaces;
using System;

namespace DataAccess.SQLite
{
    public class SQLiteTableColumn : IConverterTableColumn
    {
        /// <summary>
        /// This is the position in the SQLite result set. It can differ from ColumnIndex because
        /// the ID column takes no slot: with ps_id then call_rate, call_rate has database index 1
        /// and ColumnIndex 0.
        /// </summary>
        internal readonly int _dataBaseColumnIndex;

        internal SQLiteTableColumn(string name, string displayName, Type type, int columnIndex, int dataBaseColumnIndex, ITableColumnConverter converter = null)
        {
            Name = name;
            DisplayName = displayName;
            Type = type;
            HasConverter = converter != null;
            Converter = converter;

            ColumnIndex = columnIndex;
            _dataBaseColumnIndex = dataBaseColumnIndex;
        }

        public string Name { get; }
        public string DisplayName { get; }
        public Type Type { get; }
        public int ColumnIndex { get; }

        internal bool HasConverter { get; }
        internal ITableColumnConverter Converter { get; }

        /// <summary>
        /// Fails only when the row has no slot at ColumnIndex; a null value still returns true.
        /// </summary>
        public bool TryGetValue(ITableRow row, out object value)
        {
            value = null;

            if (row.ColumnValues.Length <= ColumnIndex)
            {
                return false;
            }

            value = row.ColumnValues[ColumnIndex];
            return true;
        }
        /// <summary>
        /// A null value yields default(T) and true; any other value goes to Utils.ConvertValue,
        /// whose result is returned.
        /// </summary>
        public bool TryGetValue<T>(ITableRow row, out T value)
        {
            var result = TryGetValue(row, out object obj);

            if (!result || obj == null)
            {
                value = default(T);
                return result;
            }

            return Utils.ConvertValue<T>(obj, out value);
        }
    }
}
