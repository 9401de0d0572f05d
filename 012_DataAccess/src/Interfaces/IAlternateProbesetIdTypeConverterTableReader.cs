namespace DataAccess.Interfaces
{
    /// <summary>
    /// Reads a table keyed by probeset_id and types its numeric columns.
    /// </summary>
    public interface IAlternateProbesetIdTypeConverterTableReader : ITableReader, IStreamInitialize
    {
    }
}
