using DataAccess.Interfaces;

namespace DataAccess.TextFile
{
    /// <summary>
    /// Reads copy-number region calls, one row per sample and region, keyed by cel_files.
    /// </summary>
    public class CNCallsTextTableReader : TextTableReader, ICNCallsTextTableReader
    {
        public CNCallsTextTableReader()
        {
            IDColumnName = "cel_files";
        }
    }
}
