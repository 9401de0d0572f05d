/*
 * Declares a table reader for mega-region CN plots, set up from an analysis result, a sample table
 * and CN region names.
 */
using System.Collections.Generic;
using AGATHA_ResultViews.Table;
using DataAccess.Interfaces;
using DataAccess.Services;

namespace AGATHA_ResultViews.CNPlot.MegaRegion
{
    public interface IMegaRegionCNPlotTableReader : ITableReaderEx
    {
        void Initialize(
            IAnalysisResult analysisResult,
            ITableVM sampleTableVM,
            IReadOnlyList<string> cnRegionList);
    }
}
