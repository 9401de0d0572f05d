using DataAccess.Interfaces;

namespace DataAccess.TextFile
{
    /// <summary>
    /// Row of a text table: its ID and one value per column, indexed by ColumnIndex.
    /// </summary>
    public class TextTableRow : ITableRow
    {
        public TextTableRow(string id, object[] columnValues, int rowIndex)
        {
            ID = id;
            ColumnValues = columnValues;
            RowIndex = rowIndex;
        }

        public string ID { get; set; }

        public object[] ColumnValues { get; }

        public int RowIndex { get; set; }
    }
}
