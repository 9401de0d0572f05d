using DataAccess.Constants;
using DataAccess.Interfaces;

namespace DataAccess.TextFile
{
    /// <summary>
    /// Reads the filtered call rate per plate (QC\Sample_QCFilteredCR.txt), keyed by plate_barcode.
    /// </summary>
    public class PlateSummaryFilteredCRTableReader : TextTableReader, IPlateSummaryFilteredCRTableReader
    {
        public PlateSummaryFilteredCRTableReader()
        {
            IDColumnName = PlateTableColumnKeys.PlateBarcode;
        }
    }
}
