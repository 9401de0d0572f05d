/*
 * One row produced by SQLiteTableReader.MoveNext: its ID, its zero-based row index, and its
 * converted values indexed by each column's ColumnIndex.
 */
namespace DataAccess.SQLite
{
    public class SQLiteTableRow : DataAccess.Interfaces.ITableRow
    {
        public SQLiteTableRow(string id, int rowIndex, object[] columnValues)
        {
            ID = id;
            RowIndex = rowIndex;
            ColumnValues = columnValues;
        }

        #region Implements of ITableRow
        public string ID { get; set; }

        public object[] ColumnValues { get; private set; }

        public int RowIndex { get; set; }

        #endregion

    }
}
