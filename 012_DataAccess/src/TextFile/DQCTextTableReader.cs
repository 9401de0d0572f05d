using DataAccess.Interfaces;

namespace DataAccess.TextFile
{
    /// <summary>
    /// Reads dish QC results keyed by cel_files.
    /// </summary>
    public class DQCTextTableReader : TextTableReader, IDQCTextTableReader
    {
        public DQCTextTableReader()
        {
            IDColumnName = "cel_files";
        }
    }
}
