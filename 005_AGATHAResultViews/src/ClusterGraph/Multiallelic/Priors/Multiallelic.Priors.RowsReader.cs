/*
 * Maps the tab-separated values of a data line onto the column names captured from the header
 * line.
 */
using System;
using System.Linq;
using System.Collections.Generic;

namespace AGATHA_ResultViews.ClusterGraph.Multiallelic.Priors
{
    public class RowsReader
    {
        private readonly string[] _columns;

        public RowsReader(string[] columns)
        {
            _columns = columns;
        }

        public IDictionary<string, string> Read(string line)
        {
            var tokens = line.Split('\t');

            // The counts must match exactly, so a trailing tab, which adds an empty token, fails
            // the whole row.
            if (tokens.Length != _columns.Length)
            {
                throw new ArgumentException("Number of values in a row doesn't match number of columns");
            }

            return MapValuesToColumns(tokens);
        }

        private Dictionary<string, string> MapValuesToColumns(IReadOnlyList<string> tokens)
        {
            // ToDictionary throws when the header repeats a column name, so such a header makes
            // every row fail.
            return _columns.Select((name, index) => new { Name = name, Value = tokens[index] })
                .ToDictionary(col => col.Name, col => col.Value);
        }
    }
}
