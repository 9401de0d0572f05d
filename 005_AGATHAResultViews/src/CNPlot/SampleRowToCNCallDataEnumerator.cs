/*
 * Converts table rows into CNCallsData as an enumerator over source rows, reading CN state, median
 * log2 ratio and barcode through three injected retrievers. CanConvert tests a row first, and
 * Convert builds the record. Each getter throws InvalidOperationException with the row attached
 * when its value is missing.
 */
using System;
using System.Collections.Generic;
using AGATHA_ResultViews.Table;
using AGATHA_ResultViews.Table.Row;
using DataAccess.TextFile;

#nullable enable
namespace AGATHA_ResultViews.CNPlot
{
    public class SampleRowToCNCallDataEnumerator : ConvertEnumerator<RowVM, CNCallsData>
    {
        private readonly IValueRetriever<string> _barcodeRetriever;
        private readonly IValueRetriever<float> _medianLog2RatioRetriever;
        private readonly IValueRetriever<string> _cnStateRetriever;

        public SampleRowToCNCallDataEnumerator(IEnumerator<RowVM> source, 
            IValueRetriever<string> barcodeRetriever,
            IValueRetriever<float> medianLog2RatioRetriever,
            IValueRetriever<string> cnStateRetriever)
            : base(source)
        {
            _barcodeRetriever = barcodeRetriever;
            _medianLog2RatioRetriever = medianLog2RatioRetriever;
            _cnStateRetriever = cnStateRetriever;
        }

        protected override CNCallsData Convert(RowVM current)
        {
            // Values are read in a fixed order: state, ratio, then barcode. The first missing one
            // decides which exception is thrown.
            var cnState = GetCNState(current);
            var log2Ratio = GetMedianLog2Ratio(current);
            var barcode = GetBarcode(current);

            var id = current.ID;

            // Tag keeps the source row so consumers of the record can get back to the table row it
            // came from.
            var data = new CNCallsData(cnState, log2Ratio, barcode, id) { Tag = current };

            return data;
        }

        protected override bool CanConvert(RowVM current)
        {
            // Barcode is not part of this test. Convert still requires it and throws if it is
            // missing.
            return _cnStateRetriever.TryGetValue(current, out _) &&
                   _medianLog2RatioRetriever.TryGetValue(current, out _);
        }

        private string GetCNState(RowVM current)
        {
            if (_cnStateRetriever.TryGetValue(current, out var value) == false)
            {
                var exception = new InvalidOperationException("Unable to retreive CN_State value for current sample");
                // The failing row goes into Exception.Data so a handler can report which row had
                // no value.
                exception.Data.Add("Row", current);
                throw exception;
            }

            return value;
        }

        private float GetMedianLog2Ratio(RowVM current)
        {
            if (_medianLog2RatioRetriever.TryGetValue(current, out var value) == false)
            {
                var exception = new InvalidOperationException("Unable to retreive MedianLog2Ratio value for current row");
                exception.Data.Add("Row", current);
                throw exception;
            }

            return value;
        }

        private string GetBarcode(RowVM current)
        {
            if (_barcodeRetriever.TryGetValue(current, out var value) == false)
            {
                var exception = new InvalidOperationException("Unable to retreive barcode value for current row");
                exception.Data.Add("Row", current);
                throw exception;
            }

            return value;
        }
    }
}
