/*
 * Builds a plot data source from a sample table by pairing its rows with a barcode-column
 * retriever and the caller's ratio and state retrievers.
 */
using System.Collections.Generic;
using System.Linq;
using AGATHA_Library.DataAccess.TextFile;
using AGATHA_ResultViews.Table;

namespace AGATHA_ResultViews
{
    public static class CNCallsDataSourceFactory
    {
        public static IEnumerable<CNCallsData> CreateCNPlotItemsSource(TableVM samples, IValueRetriever<float> medianLog2RatioRetriever, IValueRetriever<string> cnStateValueRetriever)
        {
            return new CNPlot.CNCallsDataSource(GetRowsCollection(samples), CreateBarcodeRetriever(samples), medianLog2RatioRetriever, cnStateValueRetriever);
        }

        private static IEnumerable<RowVM> GetRowsCollection(TableVM samples)
        {
            if (samples.ShowFilteredOnly)
            {
                return samples.Collection;
            }

            // OrderBy on a bool puts rows whose PassedFilter is false first; the sort is stable,
            // so each group keeps its table order.
            return samples.Collection.OrderBy(row => row.PassedFilter);
        }

        private static IValueRetriever<string> CreateBarcodeRetriever(TableVM samples)
        {
            // Single throws unless exactly one column has this key.
            return samples.AllColumns.Single(c => c.ColumnKey == "zensaro-plate-barcode").GetStringValueRetriever();
        }
    }
}
