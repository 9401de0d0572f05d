/*
 * Assembles the copy number plot data source from a sample table's rows, a reader for one fixed
 * barcode column and two caller-supplied value readers.
 */
using AGATHA_ResultViews.CNPlot;
using AGATHA_ResultViews.Table;
using AGATHA_ResultViews.Table.Column;
using AGATHA_ResultViews.Table.Row;
using DataAccess.TextFile;
using System.Collections.Generic;
using System.Linq;

namespace AGATHA_ResultViews.Analysis
{
    public static class CNCallsDataSourceFactory
    {
        public static IEnumerable<CNCallsData> CreateCNPlotItemsSource(
            ITableVM samples,
            IValueRetriever<float> medianLog2RatioRetriever,
            IValueRetriever<string> cnStateValueRetriever
            )
        {
            return new CNCallsDataSource(
                GetRowsCollection(samples),
                CreateBarcodeRetriever(samples),
                medianLog2RatioRetriever,
                cnStateValueRetriever
                );
        }

        static IEnumerable<RowVM> GetRowsCollection(ITableVM samples)
        {
            // OrderBy on a bool puts false first and keeps the order within each group, so rows
            // A(pass), B(fail), C(pass) become B, A, C.
            return samples.ShowFilteredOnly ? samples.Collection : samples.Collection.OrderBy(row => row.PassedFilter);
        }

        static IValueRetriever<string> CreateBarcodeRetriever(ITableVM samples)
        {
            // Single throws unless exactly one column has this key.
            return samples.AllColumns.Single(c => c.ColumnKey == "zensaro-plate-barcode").GetStringValueRetriever();
        }
    }
}
