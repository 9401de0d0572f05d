namespace DataAccess.Interfaces
{
    /// <summary>
    /// Reads a tab-separated sample attribute file, with row IDs reduced to file names.
    /// </summary>
    public interface ISampleFilenameTempAttributeFileTableReader : ITableReader, IStreamInitialize
    {
    }
}
