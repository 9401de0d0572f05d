/*
 * Column reader for string cells that can replace each value read with an equal string instance
 * already held in its lookup table.
 */
using System.Collections.Generic;
using DataAccess.Interfaces;

namespace DataAccess
{
  public class StringTableColumnReader : TableColumnReader<string>
  {
    private const int MAX_REUSE_COUNT = 50;

    private Dictionary<string, string> _reusedStrings = new Dictionary<string, string>(MAX_REUSE_COUNT);
    private bool _isReusing = true;

    public StringTableColumnReader(int rowCount, int columnIndex) : base(rowCount, columnIndex, null)
    {
    }

    public override void SetRow(ITableRow row)
    {
      string value = row.ColumnValues[_columnIndex] as string;

      // Reuse is tried only while it is enabled. Once the table holds MAX_REUSE_COUNT (50) entries
      // and a value misses, the table is dropped, and every later value is stored as read.
      if (value != null && _isReusing)
      {
        string existingValue;
        if (_reusedStrings.TryGetValue(value, out existingValue))
        {
          value = existingValue;
        }
        else if (_reusedStrings.Count >= MAX_REUSE_COUNT)
        {
          _reusedStrings = null;
          _isReusing = false;
        }
      }

      Values[row.RowIndex] = value;
    }
  }
}
