using System.Collections.Generic;
using System.Linq;
using DataAccess.Interfaces;

namespace DataAccess
{
  /// <summary>
  /// Puts the rows of several readers into one table, each read from its current position. The
  /// columns are those of the first reader followed by the names the later readers add; rows with
  /// the same ID become one row, where a later reader's value replaces an earlier one unless it is
  /// null or empty text. The ID column is that of the first reader.
  /// </summary>
  public class MergedTableReader : ListTableReader, IMergedTableReader
  {
    public void Initialize(IEnumerable<ITableReader> tableReaders)
    {
      Clear();
      var readers = tableReaders.ToList();
      var columns = new List<ITableColumn>();
      var columnByName = new Dictionary<string, ITableColumn>();
      foreach (var reader in readers)
      {
        foreach (var column in reader.Columns.OrderBy(c => c.ColumnIndex))
        {
          if (!columnByName.ContainsKey(column.Name))
          {
            var merged = new ListTableColumn(column.Name, column.DisplayName, column.Type, columns.Count);
            columns.Add(merged);
            columnByName.Add(column.Name, merged);
          }
        }
      }
      Columns = columns.ToArray();
      IDColumnName = readers.Count > 0 ? readers[0].IDColumnName : null;

      var rowById = new Dictionary<string, ITableRow>();
      foreach (var reader in readers)
      {
        var targets = reader.Columns.Select(c => columnByName[c.Name].ColumnIndex).ToArray();
        while (reader.MoveNext())
        {
          var source = reader.Current;
          ITableRow row;
          if (!rowById.TryGetValue(source.ID, out row))
          {
            row = new TableRow(source.ID, new object[columns.Count], RowList.Count);
            rowById.Add(source.ID, row);
            RowList.Add(row);
          }

          for (var i = 0; i < targets.Length; i++)
          {
            var value = source.ColumnValues[reader.Columns[i].ColumnIndex];
            if (value != null && !(value is string && ((string)value).Length == 0))
            {
              row.ColumnValues[targets[i]] = value;
            }
          }
        }
      }
    }
  }
}
