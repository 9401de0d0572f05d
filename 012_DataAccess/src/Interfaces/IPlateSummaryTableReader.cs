namespace DataAccess.Interfaces
{
    /// <summary>
    /// Reads the plate QC summary, keyed by plate_barcode.
    /// </summary>
    /// <seealso cref="DataAccess.Interfaces.ITextTableReader" />
    public interface IPlateSummaryTableReader : ITextTableReader
    {
    }
}
