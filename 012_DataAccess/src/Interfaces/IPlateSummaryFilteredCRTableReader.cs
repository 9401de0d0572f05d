namespace DataAccess.Interfaces
{
    /// <summary>
    /// Reads the filtered call rate per plate (QC\Sample_QCFilteredCR.txt), keyed by plate_barcode.
    /// </summary>
    /// <seealso cref="DataAccess.Interfaces.ITextTableReader" />
    public interface IPlateSummaryFilteredCRTableReader : ITextTableReader
    {
    }
}
