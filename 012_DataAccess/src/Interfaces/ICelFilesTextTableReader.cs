namespace DataAccess.Interfaces
{
    /// <summary>
    /// Reads a table keyed by the cel_files column, e.g. cel_headers.txt.
    /// </summary>
    /// <seealso cref="DataAccess.Interfaces.ITextTableReader" />
    public interface ICelFilesTextTableReader : ITextTableReader
    {
    }
}
