using DataAccess.Constants;
using DataAccess.Interfaces;

namespace DataAccess.TextFile
{
    /// <summary>
    /// Reads a table keyed by cel_files (e.g. AxiomAnalysisSuiteData\cel_headers.txt), keeping
    /// only the plate barcode column (zensaro-plate-barcode); the other columns are left out.
    /// </summary>
    public class PlateBarcodeColumnFilterTableReader : CelFilesTextTableReader, IPlateBarcodeColumnFilterTableReader
    {
        protected override TextTableColumn CreateColumn(string name, int columnIndex, int textColumnIndex)
        {
            if (name != SampleTableColumnKeys.PlateBarcode)
            {
                return null;
            }
            return base.CreateColumn(name, columnIndex, textColumnIndex);
        }
    }
}
