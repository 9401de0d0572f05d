using DataAccess.TextFile;

using System;

namespace DataAccess.Interfaces
{
    /// <summary>
    /// Defines a table reader to read rows (from the input file stream) only if the read
    /// row's lookup id is present in the input idList. The lookup ID is defined extrenally
    /// by the way of registering to OnRowCreated event.
    /// </summary>
    /// <seealso cref="DataAccess.Interfaces.ITextTableReader" />
    public interface IIsInListTextTableReader : ITextTableReader
    {
        /// <summary>
        /// Handlers set the lookup ID of each new row; without a handler, rows have no ID to match
        /// against the list.
        /// </summary>
        event Action<RowCreatedEventArgs> OnRowCreated;
        /// <summary>
        /// idColumnName names the ID column, and ColumnName names the column read for each row.
        /// </summary>
        void Initialize(System.IO.Stream stream, string idColumnName, string ColumnName);
    }
}
