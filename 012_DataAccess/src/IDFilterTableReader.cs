using System.Collections.Generic;
using DataAccess.Interfaces;

namespace DataAccess
{
  /// <summary>
  /// Keeps the rows of another reader whose ID is in the given set, read from the reader's
  /// current position; the columns are those of the reader. The set's comparer decides how IDs
  /// match.
  /// </summary>
  public class IDFilterTableReader : ListTableReader, IIDFilterTableReader
  {
    public void Initialize(ITableReader reader, HashSet<string> idsToInclude)
    {
      Clear();
      Columns = reader.Columns;
      IDColumnName = reader.IDColumnName;
      while (reader.MoveNext())
      {
        var row = reader.Current;
        if (idsToInclude.Contains(row.ID))
        {
          RowList.Add(new TableRow(row.ID, row.ColumnValues, RowList.Count));
        }
      }
    }
  }

  /// <summary>
  /// IDFilterTableReader for any sequence of IDs.
  /// </summary>
  public class IDFilterTableReaderFast : IDFilterTableReader, IIDFilterTableReaderFast
  {
    public void Initialize(ITableReader reader, IEnumerable<string> idsToInclude)
    {
      Initialize(reader, idsToInclude as HashSet<string> ?? new HashSet<string>(idsToInclude));
    }
  }
}
