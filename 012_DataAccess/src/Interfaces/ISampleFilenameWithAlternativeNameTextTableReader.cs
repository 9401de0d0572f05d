namespace DataAccess.Interfaces
{
    /// <summary>
    /// Reads a sample list keyed by "Sample Filename", or by cel_files when that column is absent.
    /// </summary>
    /// <seealso cref="DataAccess.Interfaces.ITextTableReader" />
    public interface ISampleFilenameWithAlternativeNameTextTableReader : ITextTableReader
    {
    }
}
