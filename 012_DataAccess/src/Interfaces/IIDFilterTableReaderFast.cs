using System.Collections.Generic;

namespace DataAccess.Interfaces
{
    /// <summary>
    /// Table reader whose rows can be filtered by ID - only rows with ID found in filter set will be returned.
    /// </summary>
    public interface IIDFilterTableReaderFast : ITableReaderEx
    {
        /// <summary>
        /// Takes any sequence of IDs, unlike IIDFilterTableReader, which needs a HashSet.
        /// </summary>
        void Initialize(ITableReader reader, IEnumerable<string> idsToInclude);
    }
}
