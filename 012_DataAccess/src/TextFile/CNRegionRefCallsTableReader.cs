using DataAccess.Constants;

namespace DataAccess.TextFile
{
    /// <summary>
    /// Reads the library's reference calls of the fixed copy-number regions: one row per sample and
    /// region, keyed by the sample name, with the values CN_Region and CN_State in that order, so
    /// that a row's values can be copied into a table of the same two columns.
    /// </summary>
    public class CNRegionRefCallsTableReader : CustomTableReader
    {
        public CNRegionRefCallsTableReader()
            : base("sample_name", new[] { CNRegionTableKeys.CNRegionKey, CNRegionTableKeys.CNStateKey }, new[] { "Sample", CNRegionTableKeys.CelFilesKey })
        {
        }
    }
}
