/*
 * Wraps another ITableReader and gives its string columns a numeric type when every value in them
 * parses. Initialize scans the whole wrapped table once per string column and picks int, long or
 * float for each column. It then resets the table. MoveNext reads each wrapped row and converts
 * its values through the column's converter into a new row. Initialize must run before Columns or
 * MoveNext are used, because the converter columns are built only there.
 */
using DataAccess.Interfaces;
using System;
using System.Globalization;

namespace DataAccess
{
    public class TypeConverterTableReader : TableReader, ITableReader
    {
        #region Fields
        /// <summary>
        /// Rows, RowCount, IDColumnName and Reset all come from this wrapped reader. Dispose
        /// disposes it and clears it.
        /// </summary>
        protected ITableReader Table;
        private TypeConverterColumn[] _converterColumns;
        #endregion

        #region Constructor
        public TypeConverterTableReader(): base()
        {

        }
        #endregion

        #region ITableReader Members

        public ITableColumn[] Columns => _converterColumns;

        public int RowCount => Table.RowCount;
        /// <summary>
        /// Makes Initialize run once, since each call would otherwise rescan the whole table for
        /// every string column.
        /// </summary>
        bool _initialized;
        public void Initialize()
        {
            if(_initialized)
            {
                return;
            }
            _converterColumns = new TypeConverterColumn[Table.Columns.Length];

            for(int i=0; i< Table.Columns.Length; i++)
            {
                var inCol = Table.Columns[i];

                ITypeConverter converter = null;

                // Only string columns are inferred. Any other column gets no converter, passes its
                // values through unchanged and reports its Type as string.
                if (inCol.Type == typeof(string))
                {
                    bool tryInt = true;
                    bool tryLong = true;
                    bool tryFloat = true;

                    bool hadValue = false;

                    // Each column scan starts from the first row, because the previous column's
                    // scan left the reader at the end.
                    Table.Reset();
                    while(Table.MoveNext())
                    {
                        var obj = Table.Current.ColumnValues[inCol.ColumnIndex];

                        var val = obj as string;
                        // Null, empty and whitespace-only cells are skipped, so blank cells never
                        // rule out a numeric type.
                        if (!string.IsNullOrWhiteSpace(val))
                        {
                            hadValue = true;
                            int intVal;
                            // Each flag can only turn from true to false, so one failing cell
                            // rules that type out for the whole column.
                            if(tryInt && !int.TryParse(val, NumberStyles.Number, Utils.EnglishCulture, out intVal))
                            {
                                tryInt = false;
                            }

                            long longVal;
                            if(tryLong && !long.TryParse(val, NumberStyles.Number, Utils.EnglishCulture, out longVal))
                            {
                                tryLong = false;
                            }

                            float floatVal;
                            if(tryFloat && !Utils.TryParseFloat(val, out floatVal))
                            {
                                tryFloat = false;
                            }
                        }
                    }

                    // A column whose cells are all blank keeps no converter and stays a string
                    // column.
                    if(hadValue)
                    {
                        // The narrowest type that every cell parsed as wins. For example, "12" and
                        // "3000000000" fail int on the second value but pass long, giving
                        // LongConverter. "1.5" fails both int and long, so float is used if
                        // TryParseFloat accepted every cell.
                        if (tryInt)
                        {
                            converter = new IntConverter();
                        }
                        else if (tryLong)
                        {
                            converter = new LongConverter();
                        }
                        else if (tryFloat)
                        {
                            converter = new FloatConverter();
                        }

                    }
                }

                _converterColumns[i] = new TypeConverterColumn(inCol, converter);
            }
            // Leaves the wrapped reader at its start, so the first MoveNext after Initialize
            // returns the first row.
            Table.Reset();
            _initialized = true;
        }

        public string IDColumnName
        {
            get
            {
                return Table.IDColumnName;
            }
        }

        public ITableRow Current
        {
            get;
            private set;
        }

        object System.Collections.IEnumerator.Current => Current;

        public bool MoveNext()
        {
            if (Table.MoveNext())
            {
                var inRow = Table.Current;
                // Each call builds a new array and row, so a row returned earlier is not changed
                // by later calls.
                object[] intermediateCol = new object[_converterColumns.Length];
                for(int i=0; i<_converterColumns.Length;i++)
                {
                    var outCol = _converterColumns[i];
                    intermediateCol[i] = outCol.ConvertValue(inRow.ColumnValues[outCol.ColumnIndex]);
                }
                // The ID and RowIndex of the wrapped row are kept; only the column values are
                // converted.
                Current = new TypeConverterRow(inRow.ID, intermediateCol, inRow.RowIndex);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Only the wrapped reader is reset; Current keeps the last row until MoveNext is called
        /// again.
        /// </summary>
        public void Reset()
        {
            Table.Reset();
        }

        #endregion

        #region IDisposable Members

        /// <summary>
        /// Table is set to null after disposal, so a second Dispose returns without doing anything.
        /// </summary>
        public void Dispose()
        {
            if(Table == null)
            {
                return;
            }
            Table.Dispose();
            Table = null;
        }
        #endregion

        #region PrivateClasses

        private interface ITypeConverter
        {
            object Convert(string s);
            Type NewType { get; }
        }

        private class TypeConverterColumn : ITableColumn
        {
            public TypeConverterColumn(ITableColumn col, ITypeConverter converter)
            {
                _col = col;
                _converter = converter;
            }

            private readonly ITableColumn _col;
            private readonly ITypeConverter _converter;

            public string Name => _col.Name;

            public string DisplayName => _col.DisplayName;
            
            public Type Type
            {
                get
                {
                    if (_converter != null)
                        return _converter.NewType;
                    return typeof(string);
                }
            }
            public int ColumnIndex => _col.ColumnIndex;

            /// <summary>
            /// Without a converter the value passes through unchanged. With one, a null or empty
            /// cell becomes null, and a cell that fails to parse also becomes null through the
            /// converter.
            /// </summary>
            public object ConvertValue(object obj)
            {
                if (_converter == null)
                    return obj;

                var val = obj as string;
                if (string.IsNullOrEmpty(val))
                    return null;

                return _converter.Convert(val);
            }
        }
        
        private class IntConverter : ITypeConverter
        {
            public object Convert(string s)
            {
                int val;
                if (int.TryParse(s, NumberStyles.Number, Utils.EnglishCulture, out val))
                    return val;

                return null;
            }

            public Type NewType => typeof(int);
        }

        private class LongConverter : ITypeConverter
        {
            public object Convert(string s)
            {
                long val;
                if (long.TryParse(s, NumberStyles.Number, Utils.EnglishCulture, out val))
                    return val;

                return null;
            }

            public Type NewType => typeof(long);
        }

        private class FloatConverter : ITypeConverter
        {
            public object Convert(string s)
            {
                // This parses with float.TryParse and NumberStyles.Float, not the
                // Utils.TryParseFloat used during inference. A cell this call rejects is returned
                // as null.
                float val;
                if (float.TryParse(s, NumberStyles.Float, Utils.EnglishCulture, out val))
                    return val;

                return null;
            }

            public Type NewType => typeof(float);
        }

        private class TypeConverterRow : ITableRow
        {
            public string ID
            {
                get;
                set;
            }

            public object[] ColumnValues
            {
                get;
                private set;
            }

            public int RowIndex
            {
                get;
                set;
            }

            public TypeConverterRow(string id, object[] columnValues, int rowIndex)
            {
                ID = id;
                ColumnValues = columnValues;
                RowIndex = rowIndex;
            }
        }
        #endregion
    }
}
