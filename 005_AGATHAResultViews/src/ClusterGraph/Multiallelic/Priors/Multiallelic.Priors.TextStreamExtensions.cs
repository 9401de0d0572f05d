/*
 * Enumerates a stream's text lines lazily from a byte offset, with an optional line limit.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;
using AGATHA_Library;

namespace AGATHA_ResultViews.ClusterGraph.Multiallelic.Priors
{
    public static class TextStreamExtensions
    {
        public static IEnumerable<string> GetLines(this Stream stream, int location = 0, int count = -1)
        {
            var current = 0;

            // Because this is an iterator, the seek runs when enumeration starts, not when
            // GetLines is called. A non-seekable stream is read from its current position.
            Rewind(stream, location);

            using (var reader = new SpecialStreamReader(stream, Encoding.UTF8, true, 1024, true))
            {
                // A count of -1 means no limit; any other count stops after that many lines.
                while (!reader.EndOfStream && (current < count || count == -1))
                {
                    current++;
                    yield return reader.ReadLine();
                }
            }
        }

        private static void Rewind(Stream stream, int location = 0)
        {
            if (stream.CanSeek)
            {
                stream.Seek(location, SeekOrigin.Begin);
            }
        }
    }
}
