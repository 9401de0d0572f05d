namespace DataAccess.Interfaces
{
    /// <summary>
    /// Reads a sample list keyed by the "Sample Filename" column.
    /// </summary>
    /// <seealso cref="DataAccess.Interfaces.ITextTableReader" />
    public interface ISampleFilenameTextTableReader : ITextTableReader
    {
    }
}
