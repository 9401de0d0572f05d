namespace DataAccess.Interfaces
{
    /// <summary>
    /// Reads a sample table keyed by "Sample Filename" or cel_files and types its numeric columns.
    /// </summary>
    public interface ISampleFilenameWithAlternativeNameTypeConverterTableReader : ITableReader, IStreamInitialize
    {
    }
}
