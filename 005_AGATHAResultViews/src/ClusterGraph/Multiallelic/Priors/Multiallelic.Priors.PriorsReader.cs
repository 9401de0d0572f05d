/*
 * Parses priors lazily from text lines. Blank and '#' lines are skipped, and the first remaining
 * line supplies the tab-separated column names. Each later line becomes a prior tagged with the
 * file name and line number.
 */
using System.Collections.Generic;

namespace AGATHA_ResultViews.ClusterGraph.Multiallelic.Priors
{
    public static class PriorsReader
    {
        public static IEnumerable<MultiAllelicPrior> Read(IEnumerable<string> lines, string file)
        {
            RowsReader rowsReader = null;
            var lineNum = 0;

            foreach (var line in lines)
            {
                // The counter advances before any skipping, so the number is the 1-based position
                // in the file, including header and blank lines.
                lineNum++;

                if (string.IsNullOrEmpty(line) || string.IsNullOrWhiteSpace(line) || HeaderParser.IsHeader(line))
                {
                    continue;
                }

                if (rowsReader == null)
                {
                    rowsReader = new RowsReader(line.Split('\t'));
                }
                else
                {
                    // Parsing happens during enumeration, so a bad row throws only when the caller
                    // reaches it.
                    yield return ParsePrior(rowsReader.Read(line), file, lineNum);
                }
            }
        }

        private static MultiAllelicPrior ParsePrior(IDictionary<string, string> row, string file, int line)
        {
            return PriorParser.Parse(row, file, line);
        }
    }
}
