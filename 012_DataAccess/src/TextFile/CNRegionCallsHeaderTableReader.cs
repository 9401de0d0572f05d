using DataAccess.Interfaces;

namespace DataAccess.TextFile
{
    /// <summary>
    /// Reads a copy-number region calls file for its header lines (Headers) and columns, keyed by cel_files.
    /// </summary>
    public class CNRegionCallsHeaderTableReader : TextTableReader, ICNRegionCallsHeaderTableReader
    {
        public CNRegionCallsHeaderTableReader()
        {
            IDColumnName = "cel_files";
        }
    }
}
