using System.IO;

namespace DataAccess.Interfaces
{
    /// <summary>
    /// Defines binary table reader.
    /// </summary>
    /// <seealso cref="DataAccess.Interfaces.ITableReader" />
    public interface IBinaryTableReader : ITableReader
    {
        /// <summary>
        /// The table data and its header come from two separate streams, for example
        /// SNP_SUMMARY_MAIN and SNP_SUMMARY_HEADER.
        /// </summary>
        void Initialize(Stream inputTableStream, Stream inputHeaderStream);

        /// <summary>
        /// Random access by row index; the bool reports whether the row was found.
        /// </summary>
        bool GetRow(int rowIndex);
    }
}
