using DataAccess.Interfaces;

namespace DataAccess.TextFile
{
    /// <summary>
    /// Reads a comma-separated table, where quoted fields may hold commas; the first column is
    /// the ID column.
    /// </summary>
    public class CSVTableReader : TextTableReader, ICSVTableReader
    {
        protected override string[] SplitLine(string line)
        {
            return Utils.ParseLine(line, ',').ToArray();
        }
    }
}
