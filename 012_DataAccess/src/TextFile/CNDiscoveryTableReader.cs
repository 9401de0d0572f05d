using DataAccess.Interfaces;

namespace DataAccess.TextFile
{
    /// <summary>
    /// Reads the copy-number discovery report (CNData\AxiomHMM.report.txt), which has the columns
    /// of the other copy-number reports: keyed by cel_files, the rates as floats, the rest as text.
    /// </summary>
    public class CNDiscoveryTableReader : CNReportTextTableReader, ICNDiscoveryTableReader
    {
    }
}
