namespace DataAccess.Interfaces
{
    /// <summary>
    /// Reads a table keyed by cel_files, or by "Sample Filename" when that column is absent.
    /// </summary>
    /// <seealso cref="DataAccess.Interfaces.ITextTableReader" />
    public interface ICelFilesWithAlternativeNameTextTableReader : ITextTableReader
    {
    }
}
