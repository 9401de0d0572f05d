/*
 * Declares a random-access reader that wraps another reader together with a set of IDs.
 */
using System.Collections.Generic;

namespace DataAccess.Interfaces
{
    public interface IIDFilterTableReader : ITableReaderEx
    {
        void Initialize(ITableReader reader, HashSet<string> idsToInclude);
    }
}
