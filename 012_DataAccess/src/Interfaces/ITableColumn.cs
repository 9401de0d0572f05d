using System;

namespace DataAccess.Interfaces
{
    /// <summary>
    /// Metadata about given table column.
    /// </summary>
    public interface ITableColumn
    {
        /// <summary>
        /// Name is the internal key of the column; DisplayName is the text shown to users.
        /// </summary>
        string Name { get; }

        string DisplayName { get; }

        Type Type { get; }

        /// <summary>
        /// Position of the column in ITableRow.ColumnValues.
        /// </summary>
        int ColumnIndex { get; }
    }
}
