namespace DataAccess.Interfaces
{
    /// <summary>
    /// Reads a comma-separated sample attribute file, with row IDs reduced to file names.
    /// </summary>
    public interface ICSVTempAttributeFileTableReader : ITableReader, IStreamInitialize
    {
    }
}
