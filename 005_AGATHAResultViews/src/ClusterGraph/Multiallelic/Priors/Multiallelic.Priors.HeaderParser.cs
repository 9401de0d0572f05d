/*
 * Treats any line starting with '#' as a header and splits a "#%key=value" line into a key and a
 * value.
 */
using System;
using System.Collections.Generic;

namespace AGATHA_ResultViews.ClusterGraph.Multiallelic.Priors
{
    public static class HeaderParser
    {
        public static bool IsHeader(string line) => line.StartsWith("#");

        public static KeyValuePair<string, string> ParseHeader(string headerLine)
        {
            // Only the first two '=' tokens are used, so in "#%k=a=b" the value is "a" and the
            // text after the second '=' is dropped.
            var tokens = headerLine.Split('=');

            if (tokens.Length < 2)
            {
                throw new ArgumentException("Header line has invalid format");
            }

            var key = tokens[0];
            var value = tokens[1];

            // Any leading run of '%' and '#' characters is stripped from the key.
            return new KeyValuePair<string, string>(key.TrimStart('%', '#'), value);
        }
    }
}
