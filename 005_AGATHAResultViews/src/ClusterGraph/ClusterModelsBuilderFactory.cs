/*
 * Builds ClusterModelsBuilder instances for posterior and prior files. The first line that is not
 * blank and that HeaderParser does not take as a header is read as the column header, and it
 * selects a multi-allelic or bi-allelic reader. The stream then passes to the chosen reader; when
 * no reader is created, it is disposed here. Only posteriors accept an index factory. A prior
 * opened from a path takes the file name unless a name is given.
 */
using System;
using System.IO;
using System.Linq;
using AGATHA_ResultViews.ClusterGraph.Multiallelic.Priors;

namespace AGATHA_ResultViews.ClusterGraph
{
    /// <summary>
    /// Opens prior and posterior model files as cluster model builders, choosing the reader by
    /// the file's column header: multi-allelic files name "probeset_id", "cluster" and "mean"
    /// columns, bi-allelic files an id column with BB, AB and AA clusters.
    /// </summary>
    public class ClusterModelsBuilderFactory
    {
        public ClusterModelsBuilder CreatePosteriorFromStream(string name, string path, Stream stream, Func<IProbabilitiesFileIndex> getIndex = null)
        {
            return new ClusterModelsBuilder(name, path, CreateReader(stream, ClusterModelType.Posterior, getIndex));
        }

        public ClusterModelsBuilder CreatePosteriorFromFile(string path)
        {
            return CreatePosteriorFromStream(Path.GetFileName(path), path, OpenFile(path));
        }

        public ClusterModelsBuilder CreatePriorFromFile(string path, string name = null)
        {
            return new ClusterModelsBuilder(name ?? Path.GetFileName(path), path, CreateReader(OpenFile(path), ClusterModelType.Prior, null));
        }

        private static Stream OpenFile(string path)
        {
            // FileShare.ReadWrite lets the file open while another process still holds it open for
            // writing.
            return new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
        }

        private static IProbabilitiesFileReader CreateReader(Stream stream, ClusterModelType modelType, Func<IProbabilitiesFileIndex> getIndex)
        {
            try
            {
                var header = stream.GetLines().FirstOrDefault(line => !string.IsNullOrWhiteSpace(line) && !HeaderParser.IsHeader(line));
                // Column names are trimmed, so a stray space or trailing carriage return still
                // matches.
                var columns = header?.Split('\t').Select(c => c.Trim()).ToArray() ?? new string[0];

                // The multi-allelic layout is tested first, so a header that meets both tests gets
                // the multi-allelic reader.
                if (columns.Contains("probeset_id") && columns.Contains("cluster") && columns.Contains("mean"))
                {
                    return new MultiAllelicProbabilitiesFileReader(stream, modelType);
                }

                if ((columns.Contains("id") || columns.Contains("probeset_id")) &&
                    columns.Contains("BB") && columns.Contains("AB") && columns.Contains("AA"))
                {
                    return new BiAllelicProbabilitiesFileReader(stream, modelType, getIndex);
                }
            }
            catch
            {
                // A failure while reading the header closes the stream before rethrowing, so the
                // caller is never left holding an open file.
                stream.Dispose();
                throw;
            }

            // Reached when the header matches neither layout; the stream is closed because no
            // reader owns it.
            stream.Dispose();
            throw new InvalidDataException("The file is not a cluster model file: its column header names neither BB, AB and AA clusters nor multi-allelic priors.");
        }
    }
}
