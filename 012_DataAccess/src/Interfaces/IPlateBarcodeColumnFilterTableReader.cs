namespace DataAccess.Interfaces
{
    /// <summary>
    /// Reads a sample table keeping only the plate barcode column, keyed by cel_files.
    /// </summary>
    /// <seealso cref="DataAccess.Interfaces.ITextTableReader" />
    public interface IPlateBarcodeColumnFilterTableReader : ITextTableReader
    {
    }
}
