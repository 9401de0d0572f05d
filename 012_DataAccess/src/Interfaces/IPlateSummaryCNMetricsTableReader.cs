using System.IO;

namespace DataAccess.Interfaces
{
    /// <summary>
    /// Defines a table reader for Plate_Summary_CN_Metrics.txt 
    /// </summary>
    /// <seealso cref="DataAccess.Interfaces.ITableReader" />
    public interface IPlateSummaryCNMetricsTableReader : ITableReaderEx
    {
        /// <summary>
        /// The threshold values are passed in as strings, as given.
        /// </summary>
        void Initialize(Stream stream, string mapdThreshold, string wavinessSDThreshold);
    }
}
