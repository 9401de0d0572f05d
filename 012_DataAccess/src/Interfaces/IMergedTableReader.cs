/*
 * Declares a random-access reader that is initialized from a sequence of table readers.
 */
using System.Collections.Generic;

namespace DataAccess.Interfaces
{
    public interface IMergedTableReader : ITableReaderEx
    {
        void Initialize(IEnumerable<ITableReader> tableReaders);
    }
}
