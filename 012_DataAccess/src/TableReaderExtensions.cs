using System.Collections.Generic;
using DataAccess.Interfaces;

namespace DataAccess
{
  public static class TableReaderExtensions
  {
    /// <summary>
    /// The reader's remaining rows, for one foreach or LINQ query.
    /// </summary>
    public static IEnumerable<ITableRow> AsEnumerable(this ITableReader reader)
    {
      return new SingleShotEnumerable<ITableRow>(reader);
    }
  }
}
