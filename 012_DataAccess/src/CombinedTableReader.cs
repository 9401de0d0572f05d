using System.Collections.Generic;
using System.Linq;
using DataAccess.Interfaces;

namespace DataAccess
{
  /// <summary>
  /// Joins several tables by row ID, each read from its current position: the columns of every
  /// table side by side, their names and display names prefixed with the table's prefix where one
  /// is given (a null list or entry adds none). The rows are those of the first table, followed by
  /// IDs that only later tables have; a table without a row for an ID leaves its cells null.
  /// </summary>
  public class CombinedTableReader : ListTableReader, ICombinedTableReader
  {
    /// <summary>
    /// When set, a column whose name an earlier table already gave is left out.
    /// </summary>
    protected bool SkipDuplicateColumns { get; set; }

    public void Initialize(List<ITableReader> tableReaders, IList<string> columnNamePrefixs, IList<string> columnDisplayPrefixs)
    {
      Clear();
      var columns = new List<ITableColumn>();
      var names = new HashSet<string>();
      var sourcesByTable = new List<List<KeyValuePair<ITableColumn, int>>>();
      for (var t = 0; t < tableReaders.Count; t++)
      {
        var namePrefix = columnNamePrefixs != null && t < columnNamePrefixs.Count ? columnNamePrefixs[t] : null;
        var displayPrefix = columnDisplayPrefixs != null && t < columnDisplayPrefixs.Count ? columnDisplayPrefixs[t] : null;
        var sources = new List<KeyValuePair<ITableColumn, int>>();
        foreach (var column in tableReaders[t].Columns.OrderBy(c => c.ColumnIndex))
        {
          var name = namePrefix + column.Name;
          if (!names.Add(name) && SkipDuplicateColumns)
          {
            continue;
          }

          columns.Add(new ListTableColumn(name, displayPrefix + column.DisplayName, column.Type, columns.Count));
          sources.Add(new KeyValuePair<ITableColumn, int>(column, columns.Count - 1));
        }
        sourcesByTable.Add(sources);
      }
      Columns = columns.ToArray();
      IDColumnName = tableReaders.Count > 0 ? tableReaders[0].IDColumnName : null;

      var rowById = new Dictionary<string, ITableRow>();
      for (var t = 0; t < tableReaders.Count; t++)
      {
        var reader = tableReaders[t];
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

          foreach (var pair in sourcesByTable[t])
          {
            row.ColumnValues[pair.Value] = source.ColumnValues[pair.Key.ColumnIndex];
          }
        }
      }
    }
  }

  /// <summary>
  /// CombinedTableReader that keeps only the first column of each name.
  /// </summary>
  public class DuplicateColumnFilterReader : CombinedTableReader, IDuplicateColumnFilterReader
  {
    public DuplicateColumnFilterReader()
    {
      SkipDuplicateColumns = true;
    }
  }
}
