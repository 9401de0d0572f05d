/*
 * Declares a random-access reader that is initialized from an analysis result, the selected sample
 * names and a library service.
 */
using DataAccess.Services;

using System.Collections.Generic;

namespace DataAccess.Interfaces
{
    public interface IWholeGenomeViewTableReader : ITableReaderEx
    {
        void Initialize(IAnalysisResult analysisResult, IList<string> selectedSamples, ILibraryService libraryService);
    }
}
