namespace DataAccess.Interfaces
{
    /// <summary>
    /// Reads the sample sheet that SampleInfo.SaveToBinary writes.
    /// </summary>
    /// <seealso cref="DataAccess.Interfaces.ITableReader" />
    public interface ISampleInfoBinaryTableReader : ITableReader, IStreamInitialize
    {
    }
}
