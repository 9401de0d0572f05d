namespace DataAccess.Interfaces
{
    /// <summary>
    /// Reads a comma-separated table and types its numeric columns (see TypeConverterTableReader).
    /// </summary>
    public interface ICSVTypeConverterTableReader : ITableReader, IStreamInitialize
    {
    }
}
