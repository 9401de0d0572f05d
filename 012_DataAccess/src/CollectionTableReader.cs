using System;
using System.Collections.Generic;
using DataAccess.Interfaces;

namespace DataAccess
{
  /// <summary>
  /// Base of the readers that fill their table in memory: a derived reader calls Initialize with
  /// its ID column, sets Columns, adds its rows to _rows and then takes _rowEnum from _rows.
  /// </summary>
  public abstract class CollectionTableReader : ITableReaderEx
  {
    protected readonly List<TableRow> _rows = new List<TableRow>();
    protected IEnumerator<TableRow> _rowEnum;

    public ITableColumn[] Columns { get; protected set; } = new ITableColumn[0];

    public int RowCount => _rows.Count;

    public string IDColumnName { get; private set; }

    public IReadOnlyList<ITableRow> Rows => _rows;

    /// <summary>
    /// Starts the table again, empty, with the given ID column.
    /// </summary>
    protected void Initialize(string idColumnName)
    {
      IDColumnName = idColumnName;
      Columns = new ITableColumn[0];
      _rows.Clear();
      _rowEnum = _rows.GetEnumerator();
    }

    /// <summary>
    /// A TableColumn of the given value type.
    /// </summary>
    protected static ITableColumn CreateTableColumn(string name, Type type, int columnIndex, string displayName)
    {
      return (ITableColumn)Activator.CreateInstance(typeof(TableColumn<>).MakeGenericType(type), name, displayName ?? name, columnIndex);
    }

    public ITableRow Current => _rowEnum?.Current;

    object System.Collections.IEnumerator.Current => Current;

    public bool MoveNext()
    {
      return _rowEnum != null && _rowEnum.MoveNext();
    }

    public void Reset()
    {
      _rowEnum = _rows.GetEnumerator();
    }

    public virtual void Dispose()
    {
      _rowEnum?.Dispose();
      _rows.Clear();
    }
  }
}
