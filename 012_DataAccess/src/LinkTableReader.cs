using System.Collections.Generic;
using System.Linq;
using DataAccess.Interfaces;

namespace DataAccess
{
  /// <summary>
  /// The rows of a reader, each followed by the values of the linked reader's row whose ID is the
  /// row's value in the link column (e.g. each sample with the QC result of its plate). The
  /// columns are those of the reader followed by those of the linked reader; a row whose link
  /// value names no linked row leaves the linked cells null. The IDs are those of the reader.
  /// </summary>
  public class LinkTableReader : ListTableReader, ILinkTableReader
  {
    public void Initialize(ITableReader reader, string linkColumnName, ITableReader linkedReader)
    {
      Clear();
      var sourceColumns = reader.Columns.OrderBy(c => c.ColumnIndex).ToArray();
      var linkedColumns = linkedReader.Columns.OrderBy(c => c.ColumnIndex).ToArray();
      var columns = new List<ITableColumn>();
      foreach (var column in sourceColumns.Concat(linkedColumns))
      {
        columns.Add(new ListTableColumn(column.Name, column.DisplayName, column.Type, columns.Count));
      }
      Columns = columns.ToArray();
      IDColumnName = reader.IDColumnName;

      var linkedRows = new Dictionary<string, ITableRow>();
      while (linkedReader.MoveNext())
      {
        linkedRows[linkedReader.Current.ID] = linkedReader.Current;
      }

      var linkColumn = sourceColumns.FirstOrDefault(c => c.Name == linkColumnName);
      while (reader.MoveNext())
      {
        var source = reader.Current;
        var values = new object[columns.Count];
        for (var i = 0; i < sourceColumns.Length; i++)
        {
          values[i] = source.ColumnValues[sourceColumns[i].ColumnIndex];
        }

        ITableRow linked;
        var link = linkColumn == null ? null : source.ColumnValues[linkColumn.ColumnIndex]?.ToString();
        if (link != null && linkedRows.TryGetValue(link, out linked))
        {
          for (var i = 0; i < linkedColumns.Length; i++)
          {
            values[sourceColumns.Length + i] = linked.ColumnValues[linkedColumns[i].ColumnIndex];
          }
        }
        RowList.Add(new TableRow(source.ID, values, RowList.Count));
      }
    }
  }
}
