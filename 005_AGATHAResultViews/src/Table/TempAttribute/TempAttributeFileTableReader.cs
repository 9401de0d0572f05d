/*
 * Forwards columns, row count, enumeration and disposal to InnerReader, which subclasses must set
 * before use. The only change it makes is rewriting each current row's ID to its file-name part.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using DataAccess;
using DataAccess.Interfaces;

namespace AGATHA_ResultViews.Table.TempAttribute
{
    public abstract class TempAttributeFileTableReader : ITableReader
    {
        protected ITableReader InnerReader;

        public void Dispose()
        {
            InnerReader.Dispose();
        }

        public bool MoveNext()
        {
            return InnerReader.MoveNext();
        }

        public void Reset()
        {
            InnerReader.Reset();
        }

        public ITableRow Current
        {
            get
            {
                if (InnerReader.Current == null)
                {
                    return null;
                }

                // A new row is built on each access. An ID such as "runs/s1.txt" becomes "s1.txt",
                // while values and index pass through unchanged.
                TableRow row = new TableRow(Path.GetFileName(InnerReader.Current.ID), InnerReader.Current.ColumnValues, InnerReader.Current.RowIndex);
                return row;
            }
        }

        object IEnumerator.Current => Current;

        public ITableColumn[] Columns => InnerReader.Columns;
        public int RowCount => InnerReader.RowCount;

        public void Initialize()
        {
        }

        public string IDColumnName => InnerReader.IDColumnName;
    }
}
