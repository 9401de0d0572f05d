using DataAccess.Interfaces;

namespace DataAccess.TextFile
{
    /// <summary>
    /// Reads the copy-number region summary keyed by CN_Region.
    /// </summary>
    public class CNRegionsSummaryTextTableReader : TextTableReader, ICNRegionsSummaryTextTableReader
    {
        public CNRegionsSummaryTextTableReader()
        {
            IDColumnName = "CN_Region";
            idColumnAlternativeName = new string[] { "CN Region" };
        }
    }
}
