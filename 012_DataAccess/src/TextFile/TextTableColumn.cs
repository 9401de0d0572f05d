using System;
using DataAccess.Interfaces;

namespace DataAccess.TextFile
{
    /// <summary>
    /// Column of a text table. ColumnIndex is the slot in the row values, TextColumnIndex the
    /// field of the text line the value is read from (-1 for a column that no file gave).
    /// </summary>
    public class TextTableColumn : ITableColumn
    {
        private readonly ITableColumnConverter _converter;

        /// <summary>
        /// A null displayName shows the column under its name.
        /// </summary>
        public TextTableColumn(string name, Type type, int columnIndex, int textColumnIndex, string displayName = null)
            : this(name, type, columnIndex, textColumnIndex, displayName, null)
        {
        }

        internal TextTableColumn(string name, Type type, int columnIndex, int textColumnIndex, string displayName, ITableColumnConverter converter)
        {
            Name = name;
            DisplayName = displayName ?? name;
            Type = type;
            ColumnIndex = columnIndex;
            TextColumnIndex = textColumnIndex;
            _converter = converter;
        }

        public string Name { get; }

        public string DisplayName { get; }

        public Type Type { get; }

        public int ColumnIndex { get; }

        public int TextColumnIndex { get; }

        /// <summary>
        /// Turns the text of a cell into the column's value; without a converter the text is
        /// kept.
        /// </summary>
        public object ConvertValue(object value)
        {
            return _converter == null ? value : _converter.ConvertValue(value);
        }
    }
}
