/*
 * One table row: its ID, the cell values indexed by column, and RowIndex, which column readers use
 * as the array slot.
 */
using DataAccess.Interfaces;

namespace DataAccess
{
  public class TableRow : ITableRow
  {
    public TableRow(string id, object[] columnValues, int rowIndex)
    {
      ColumnValues = columnValues;
      ID = id;
      RowIndex = rowIndex;
    }

    public string ID { get; set; }


    public object[] ColumnValues { get; }

    public int RowIndex { get; set; }
  }
}
