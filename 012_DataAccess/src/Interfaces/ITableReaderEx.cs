using System.Collections.Generic;

namespace DataAccess.Interfaces
{
    /// <summary>
    /// In addition to ITableReader interface, random access to rows is also
    /// provided. Used for multithread reading.
    /// </summary>
    /// <seealso cref="DataAccess.Interfaces.ITableReader" />
    public interface ITableReaderEx : ITableReader
    {
        /// <summary>
        /// Indexed list of all rows, for reading from more than one thread.
        /// </summary>
        IReadOnlyList<ITableRow> Rows { get; }
    }
}
