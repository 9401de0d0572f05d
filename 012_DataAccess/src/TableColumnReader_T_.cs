/*
 * Column readers that gather one column of a table into an array indexed by row, filled one
 * ITableRow at a time through SetRow.
 */
using DataAccess.Interfaces;

namespace DataAccess
{
  public class TableColumnReader<T> : ITableColumnReader
  {
    public readonly T[] Values;

    protected readonly int _columnIndex;
    protected readonly T _defaultValue;

    /// <summary>
    /// Values has one slot per row, each preset to defaultValue, so rows never passed to SetRow
    /// keep that value.
    /// </summary>
    public TableColumnReader(int rowCount, int columnIndex, T defaultValue = default(T))
    {
      Values = new T[rowCount];
      for (int i = 0; i < Values.Length; i++)
      {
        Values[i] = defaultValue;
      }

      _columnIndex = columnIndex;
      _defaultValue = defaultValue;
    }

    public virtual void SetRow(ITableRow row)
    {
      var value = row.ColumnValues[_columnIndex];

      // A null cell or a cell of another type stores the default. For example, a boxed long in an
      // int column gives defaultValue.
      if (value != null && value is T)
      {
        Values[row.RowIndex] = (T)value;
      }
      else
      {
        Values[row.RowIndex] = _defaultValue;
      }
    }
  }

  /// <summary>
  /// HasValues records for each row whether a real T was read, so a stored default can be told
  /// apart from a read value that happens to equal it.
  /// </summary>
  public class NullableTableColumnReader<T> : TableColumnReader<T> where T : struct
  {
    public readonly bool[] HasValues;

    public NullableTableColumnReader(int rowCount, int columnIndex) : base(rowCount, columnIndex)
    {
      HasValues = new bool[rowCount];
    }

    public override void SetRow(ITableRow row)
    {
      var value = row.ColumnValues[_columnIndex];

      if (value != null && value is T)
      {
        Values[row.RowIndex] = (T)value;
        HasValues[row.RowIndex] = true;
      }
      else
      {
        Values[row.RowIndex] = _defaultValue;
        HasValues[row.RowIndex] = false;
      }
    }
  }
}
