/*
 * Provides typed accessors for a parsed row. A missing column throws KeyNotFoundException, and a
 * malformed value throws FormatException.
 */
using System.Linq;
using System.Collections.Generic;
using System.Globalization;

namespace AGATHA_ResultViews.ClusterGraph.Multiallelic.Priors
{
    public static class RowValuesRetrieverExtensions
    {
        public static string GetString(this IDictionary<string, string> row, string name)
        {
            return row[name];
        }

        public static int GetInt(this IDictionary<string, string> row, string name)
        {
            // int.Parse without a culture argument uses the current culture.
            return int.Parse(row[name]);
        }

        public static double GetDouble(this IDictionary<string, string> row, string name)
        {
            return ParseDouble(row[name]);
        }

        public static double[] GetDoubles(this IDictionary<string, string> row, string name)
        {
            // A list such as "1.5,2.0" becomes [1.5, 2.0]; an empty cell or an empty item between
            // commas throws FormatException.
            return row[name].Split(',').Select(ParseDouble).ToArray();
        }

        private static double ParseDouble(string str)
        {
            // The invariant culture makes '.' the decimal separator whatever the machine's
            // regional settings are.
            return double.Parse(str, CultureInfo.InvariantCulture);
        }
    }
}
