/*
 * Presents a string value retriever as a normal, string-typed table column whose key and header
 * are both "zensaro-plate-barcode", handing the injected retriever straight back to callers.
 * Cloning this column is not supported.
 */
using System;
using AGATHA_ResultViews.Table;
using AGATHA_ResultViews.Table.Column;
using AGATHA_ResultViews.Table.Row;
using DataAccess.TextFile;

namespace AGATHA_ResultViews.CNPlot
{
    public class  CNBarcodeColumnVM : ColumnVM
    {
        private readonly IValueRetriever<string> _cnBarcodeValueRetriever;

        public CNBarcodeColumnVM(IValueRetriever<string> cnBarcodeValueRetriever)
            : base("zensaro-plate-barcode", "zensaro-plate-barcode", SupportedColumnValueType.String)
        {
            _cnBarcodeValueRetriever = cnBarcodeValueRetriever;
        }

        public override ColumnType ColumnType
        {
            get { return ColumnType.Normal; }
        }

        public override IValueRetriever<string> GetStringValueRetriever()
        {
            return _cnBarcodeValueRetriever;
        }

        public override ColumnVM Clone()
        {
            // Any code that copies columns through Clone gets a NotSupportedException for this
            // column.
            throw new NotSupportedException();
        }
    }
}
