using System;
using System.Collections.Generic;
using System.IO;
using DataAccess;
using System.IO.Compression;
using System.Text;

namespace AGATHA_Library
{
    /// <summary>
    /// Builds and persists a map from each record ID to the byte offset of its line in a
    /// tab-separated result file.
    /// </summary>
    public static class PosteriorFileHelper
    {
        /// <summary>
        /// Create an index.
        /// </summary>
        /// <param name="stream"></param>
        /// <param name="leaveOpen">If target stream is a Viewer FileStream, it will leave the cursor at the beginning.
        /// If target stream is a batch's stream, it is supposed to be closed already, but we need to make sure in case it's still open.</param>
        /// <returns></returns>
        public static Dictionary<string, long> CacheAllSNPs(Stream stream, bool leaveOpen)
        {
            stream.Seek(0, SeekOrigin.Begin);
            using (var reader = new SpecialStreamReader(stream, Encoding.UTF8, true, 1024, leaveOpen))
            {

                var line = string.Empty;
                while (!reader.EndOfStream)
                {
                    line = reader.ReadLine();
                    // Lines starting with # are preamble. The first other line is taken as the
                    // column header.
                    if (!line.StartsWith(@"#")) break;
                }

                var headers = line.Split('\t');

                // just as a safeguard, this value needs to be updated when there's chip type with different ID column name or without ID column
                var snpIdx = -1;
                // If both "id" and "probeset_id" are present, the later column wins.
                for (var i = 0; i < headers.Length; i++)
                {
                    switch (headers[i].ToLower())
                    {
                        case "id":
                            snpIdx = i;
                            break;
                        case "probeset_id":
                            snpIdx = i;
                            break;
                    }
                }

                if (snpIdx == -1)
                {
                    throw new Exception("The ID column is not found.");
                }

                var cache = new Dictionary<string, long>();
                // A file with a header and no data lines gives an empty cache.
                if (reader.EndOfStream) return cache; // header.


                // The position is captured before ReadLine, so it is the offset where the line
                // starts.
                var currentPosition = reader.CurrentPosition;
                line = reader.ReadLine();
                var previousPosition = 0L;
                string previousID = null;
                while (true)
                {
                    if (!string.IsNullOrEmpty(line))
                    {
                        // Each ID is stored one step late, when the next non-empty line is found,
                        // and the last one is flushed after the loop. A duplicate ID keeps its
                        // last offset.
                        if (previousID != null)
                            cache[previousID] = previousPosition;

                        // ID is supposed to be the first column. This code was not checking the specific column and just assuming the column 0 is ID column.
                        // The assumption holds still, but using index from the header is more precise. (most of T.P. files have ID colum as the first column.)
                        if (snpIdx == 0)
                            previousID = line.Substring(0, line.IndexOf('\t'));
                        else
                            previousID = line.Split('\t')[snpIdx];

                        previousPosition = currentPosition;
                    }
                    if (reader.EndOfStream)
                        break;
                    currentPosition = reader.CurrentPosition;
                    line = reader.ReadLine();
                }
                if (previousID != null)
                    cache[previousID] = previousPosition;

                return cache;
            }
        }

        /// <summary>
        /// Format is an Int32 count, then a length-prefixed string and an Int64 offset per entry,
        /// all gzipped. Disposes outputStream.
        /// </summary>
        public static void WriteCache(Dictionary<string, long> cache, Stream outputStream)
        {
            using (outputStream)
            using (GZipStream zipStream = new GZipStream(outputStream, CompressionMode.Compress))
            using (BufferedStream bufferedStream = new BufferedStream(zipStream))
            using (BinaryWriter writer = new BinaryWriter(bufferedStream))
            {
                // Writes the count first so ReadCache knows how many entries follow.
                writer.Write(cache.Count);
                foreach (var kv in cache)
                {
                    writer.Write(kv.Key);
                    writer.Write(kv.Value);
                }
            }
        }

        /// <summary>
        /// Must mirror the field order used by WriteCache. A truncated stream throws
        /// EndOfStreamException.
        /// </summary>
        public static Dictionary<string, long> ReadCache(Stream inputStream)
        {
            var cache = new Dictionary<string, long>();
            using (BinaryReader reader = new BinaryReader(new BufferedStream(new GZipStream(inputStream, CompressionMode.Decompress))))
            {
                var count = reader.ReadInt32();
                for (int i = 0; i < count; i++)
                {
                    var snpId = reader.ReadString();
                    var pos = reader.ReadInt64();

                    cache[snpId] = pos;
                }
                // Duplicate keys in the file would shrink the dictionary and trigger this error.
                if (count != cache.Count)
                    throw new Exception("count doesn't match the expected number of count");
            }
            return cache;
        }

        /// <summary>
        /// Returns the path to use for the posterior file, and whether it already lives in the
        /// output folder.
        /// </summary>
        public static (string, bool) GetPosteriorFinalPath(string snpPosteriorsOutputFile, string outputDir, string batchName)
        {
            var isPosteriorInBatchFolter = false;

            // Mac/Win compat: Path.GetDirectoryName cannot directly be passed to outputDir.Replace
            var posteriorDir = Path.GetDirectoryName(snpPosteriorsOutputFile);

            // Removing "\batchName" from outputDir gives its parent. For "C:\out\B1" with batch
            // "B1" the parent is "C:\out", which must equal the posterior file's folder.
            if (!string.IsNullOrEmpty(posteriorDir) && outputDir.Replace(@"\" + batchName, string.Empty).Equals(posteriorDir))
            {
                // Just copying it into the output directory isn't necessary as it's already there.
                snpPosteriorsOutputFile = Path.Combine(outputDir, Path.GetFileName(snpPosteriorsOutputFile));
                isPosteriorInBatchFolter = true;
            }

            return (snpPosteriorsOutputFile, isPosteriorInBatchFolter);
        }

    }
}
