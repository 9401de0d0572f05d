using System.Collections.Generic;

namespace DataAccess.Interfaces
{
    /// <summary>
    /// Defines methods for combined table reader.
    /// </summary>
    /// <seealso cref="DataAccess.Interfaces.ITableReader" />
    public interface ICombinedTableReader : ITableReader
    {
        /// <summary>
        /// The prefix lists are used together with tableReaders when naming the combined columns,
        /// so all three are expected to line up.
        /// </summary>
        void Initialize(List<ITableReader> tableReaders, IList<string> columnNamePrefixs, IList<string> columnDisplayPrefixs);
    }
}
