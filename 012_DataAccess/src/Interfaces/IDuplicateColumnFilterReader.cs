using System.Collections.Generic;

namespace DataAccess.Interfaces
{
    /// <summary>
    /// Defines interface for table reader that filters out duplucate columns
    /// </summary>
    /// <seealso cref="DataAccess.Interfaces.ITableReader" />
    public interface IDuplicateColumnFilterReader : ITableReader
    {
        /// <summary>
        /// The prefixes keep columns from different tables apart when they are named.
        /// </summary>
        void Initialize(List<ITableReader> tables, IList<string> columnNamePrefixs, IList<string> columnDisplayPrefixs);
    }
}
