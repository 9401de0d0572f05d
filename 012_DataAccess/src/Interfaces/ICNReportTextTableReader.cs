namespace DataAccess.Interfaces
{
    /// <summary>
    /// Reads a genotyping or copy-number QC report (e.g. QC\GenotypingQC.report.txt), keyed by cel_files.
    /// </summary>
    /// <seealso cref="DataAccess.Interfaces.ITextTableReader" />
    public interface ICNReportTextTableReader : ITextTableReader
    {
    }
}
