/*
 * Enumerates ITableRow items and exposes the column metadata, the row count and the ID column
 * name.
 */
using System.Collections;
using System.Collections.Generic;

namespace DataAccess.Interfaces
{
    public interface ITableReader : IEnumerator<ITableRow>
    {
        ITableColumn[] Columns { get; }

        int RowCount { get; }
        
        string IDColumnName { get; }
    }
}
