using DataAccess.Constants;

namespace DataAccess.TextFile
{
    /// <summary>
    /// Reads the copy-number region QC summary written by the CNV mix utility, keyed by the CN
    /// region. Its "#%message-N=..." header lines come back in Headers.
    /// </summary>
    public class CNRegionsQCSummaryTextTableReader : TextTableReader
    {
        public CNRegionsQCSummaryTextTableReader()
        {
            IDColumnName = CNRegionTableKeys.CNRegionKey;
            idColumnAlternativeName = new string[] { CNRegionQCTableColumnKeys.ID };
        }
    }
}
