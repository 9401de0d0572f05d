namespace DataAccess.Interfaces
{
    /// <summary>
    /// Reads a plate summary keeping only the plate QC result column, keyed by plate_barcode.
    /// </summary>
    /// <seealso cref="DataAccess.Interfaces.ITextTableReader" />
    public interface IPlateQCResultColumnFilterTableReader : ITextTableReader
    {
    }
}
