using DataAccess.Constants;
using DataAccess.Interfaces;

namespace DataAccess.TextFile
{
    /// <summary>
    /// Reads a plate summary (e.g. QC\Plate_QCSummary.txt) keyed by plate_barcode, keeping only
    /// the plate_qc_result column ("Result"); the other columns are left out.
    /// </summary>
    public class PlateQCResultColumnFilterTableReader : PlateSummaryTableReader, IPlateQCResultColumnFilterTableReader
    {
        protected override TextTableColumn CreateColumn(string name, int columnIndex, int textColumnIndex)
        {
            if (name != PlateTableColumnKeys.PlateQCResult)
            {
                return null;
            }
            return base.CreateColumn(name, columnIndex, textColumnIndex);
        }
    }
}
