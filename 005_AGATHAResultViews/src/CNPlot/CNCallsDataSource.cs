/*
 * Exposes a set of table rows as a lazily produced sequence of copy-number call items. The rows
 * and three value retrievers for the barcode, log2 ratio median and state are stored once. Each
 * enumeration hands them to a new row-to-call enumerator, so every pass reads the rows source
 * again from its start.
 */
using System.Collections.Generic;
using AGATHA_ResultViews.Common;
using AGATHA_ResultViews.Table;
using AGATHA_ResultViews.Table.Row;
using DataAccess.TextFile;
using System.Linq;

namespace AGATHA_ResultViews.CNPlot
{
    public class CNCallsDataSource : Enumerable<CNCallsData>
    {
        private readonly IEnumerable<RowVM> _rowsSource;
        private readonly IValueRetriever<string> _barcodeRetriever;
        private readonly IValueRetriever<float> _log2RatioMedianRetriever;
        private readonly IValueRetriever<string> _stateValueRetriever;
        
        public CNCallsDataSource(
            IEnumerable<RowVM> rowsSource,
            IValueRetriever<string> barcodeRetriever,
            IValueRetriever<float> log2RatioMedianRetriever,
            IValueRetriever<string> stateValueRetriever)
        {
            _rowsSource = rowsSource;
            _barcodeRetriever = barcodeRetriever;
            _log2RatioMedianRetriever = log2RatioMedianRetriever;
            _stateValueRetriever = stateValueRetriever;
        }

        /// <summary>
        /// Each call starts a separate enumerator over the rows source, so two concurrent passes do
        /// not share a position and later rows added to a live source are seen on the next pass.
        /// </summary>
        public override IEnumerator<CNCallsData> GetEnumerator()
        {
            return new SampleRowToCNCallDataEnumerator(_rowsSource.GetEnumerator(),
                _barcodeRetriever,
                _log2RatioMedianRetriever,
                _stateValueRetriever);
        }
    }
}
