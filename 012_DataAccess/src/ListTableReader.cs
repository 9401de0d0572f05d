using System;
using System.Collections.Generic;
using DataAccess.Interfaces;

namespace DataAccess
{
  /// <summary>
  /// Base of the readers that build their table in memory from other readers: the rows are held
  /// in a list, which gives both the enumerator and the random access of ITableReaderEx.
  /// </summary>
  public abstract class ListTableReader : ITableReaderEx
  {
    protected readonly List<ITableRow> RowList = new List<ITableRow>();
    private int _position = -1;

    public ITableColumn[] Columns { get; protected set; } = new ITableColumn[0];

    public int RowCount => RowList.Count;

    public string IDColumnName { get; protected set; }

    public IReadOnlyList<ITableRow> Rows => RowList;

    public ITableRow Current => _position >= 0 && _position < RowList.Count ? RowList[_position] : null;

    object System.Collections.IEnumerator.Current => Current;

    public bool MoveNext()
    {
      if (_position < RowList.Count)
      {
        _position++;
      }
      return _position < RowList.Count;
    }

    public void Reset()
    {
      _position = -1;
    }

    public virtual void Dispose()
    {
      RowList.Clear();
    }

    /// <summary>
    /// Empties the table before it is built again.
    /// </summary>
    protected void Clear()
    {
      RowList.Clear();
      Columns = new ITableColumn[0];
      _position = -1;
    }
  }

  /// <summary>
  /// Column of a table built in memory.
  /// </summary>
  public class ListTableColumn : ITableColumn
  {
    public ListTableColumn(string name, string displayName, Type type, int columnIndex)
    {
      Name = name;
      DisplayName = displayName ?? name;
      Type = type;
      ColumnIndex = columnIndex;
    }

    public string Name { get; }

    public string DisplayName { get; }

    public Type Type { get; }

    public int ColumnIndex { get; }
  }
}
