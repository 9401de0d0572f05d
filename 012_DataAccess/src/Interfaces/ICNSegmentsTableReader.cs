using DataAccess.Services;

using System.Collections.Generic;

namespace DataAccess.Interfaces
{
    /// <summary>
    /// Defines a table reader for cnsegments.txt
    /// </summary>
    /// <seealso cref="DataAccess.Interfaces.ITableReader" />
    public interface ICNSegmentsTableReader : ITableReaderEx
    {
        /// <summary>
        /// Reads segments only for the selected samples.
        /// </summary>
        void Initialize(IAnalysisResult analysisResult, IList<string> selectedSamples);
    }
}
