/*
 * Declares a random-access segments table reader. It is initialized from an analysis result, the
 * selected samples, pairs of sample strings to load and a library service, and then reports the
 * count and names of the samples it loaded.
 */
using DataAccess.Services;

using System;
using System.Collections.Generic;

namespace DataAccess.Interfaces
{
    /// <summary>
    /// Defines a table reader for CN_Discovery_segments.txt
    /// </summary>
    /// <seealso cref="DataAccess.Interfaces.ITableReader" />
    public interface ICNDiscoverySegmentsTableReader : ITableReaderEx
    {
        int LoadedSamplesCount { get; }
        IReadOnlyList<string> LoadedSampleNames { get; }
        void Initialize(IAnalysisResult analysisResult, IList<string> selectedSamples, IReadOnlyList<Tuple<string, string>> samplesForLoad, ILibraryService libraryService);
    }
}
