using System.IO;

namespace AGATHA_ResultViews.Utility
{
    /// <summary>
    /// A JalbeLix genomic annotation file on disk and the genome it annotates, as read from its
    /// information table.
    /// </summary>
    public class NAGAFileDescription
    {
        public NAGAFileDescription(string filePath, string genomeVersion, string genomeSpecies, string ncbiVersion, string jalbeLixVersion)
        {
            FilePath = filePath;
            GenomeVersion = genomeVersion;
            GenomeSpecies = genomeSpecies;
            NcbiVersion = ncbiVersion;
            JalbeLixVersion = jalbeLixVersion;
        }

        public string FilePath { get; }

        public string FileName => Path.GetFileName(FilePath);

        public string GenomeVersion { get; }

        public string GenomeSpecies { get; }

        public string NcbiVersion { get; }

        public string JalbeLixVersion { get; }

        public override string ToString()
        {
            return FileName;
        }
    }
}
