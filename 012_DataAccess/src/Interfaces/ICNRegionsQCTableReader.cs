namespace DataAccess.Interfaces
{
    /// <summary>
    /// Reads the copy-number region QC table (e.g. CNData\CNVmixUtil.cnregions.qc.txt), keyed by the CN region.
    /// </summary>
    /// <seealso cref="DataAccess.Interfaces.ITextTableReader" />
    public interface ICNRegionsQCTableReader : ITextTableReader
    {
    }
}
