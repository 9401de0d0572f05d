using DataAccess.Services;

using System.Collections.Generic;

namespace DataAccess.Interfaces
{
    /// <summary>
    /// Defines a table reader for CN_DiscoveryLOH_segments.txt
    /// </summary>
    /// <seealso cref="DataAccess.Interfaces.ITableReader" />
    public interface ICNDiscoveryLohSegmentsTableReader : ITableReaderEx
    {
        /// <summary>
        /// Count and names of the samples actually loaded, which can be fewer than the number
        /// selected.
        /// </summary>
        int LoadedSamplesCount { get; }
        IReadOnlyList<string> LoadedSampleNames { get; }
        /// <summary>
        /// Loads segments only for the selected samples of the analysis result.
        /// </summary>
        void Initialize(IAnalysisResult analysisResult, IList<string> selectedSamples);
    }
}
