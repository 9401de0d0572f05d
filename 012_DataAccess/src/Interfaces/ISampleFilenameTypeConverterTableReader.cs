namespace DataAccess.Interfaces
{
    /// <summary>
    /// Reads a sample table keyed by "Sample Filename" and types its numeric columns.
    /// </summary>
    public interface ISampleFilenameTypeConverterTableReader : ITableReader, IStreamInitialize
    {
    }
}
