/*
 * Reads the metadata header of a priors file. The leading '#' lines are taken up to the first
 * non-header line, and only those starting with "#%" are parsed into key and value pairs. Typed
 * properties are filled through lenient lookups, which return the type's default when a key is
 * absent, repeated or cannot be converted. The format version comes from SnpPosteriorFormatVer
 * when that key exists, otherwise from ModelFileFormatVer, and a result of 0 is treated as version
 * 1.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace AGATHA_ResultViews.ClusterGraph.Multiallelic.Priors
{
    public class PriorsFileHeader
    {
        public Guid Guid { get; private set; }
        public DateTime CreateDate { get; private set; }
        public int FormatVersion { get; private set; }
        public string[] DataOrder { get; private set; }
        public string[] ChipTypes { get; private set; }
        public string LibSetName { get; private set; }
        public string LibSetVersion { get; private set; }

        public static PriorsFileHeader ReadFrom(Stream stream)
        {
            // TakeWhile stops at the first non-header line, so '#' lines that appear after data
            // starts are not read as header lines.
            var headers = stream.GetLines()
                .TakeWhile(HeaderParser.IsHeader)
                .ToArray()
                .Where(line => line.StartsWith("#%"))
                .Select(HeaderParser.ParseHeader)
                .ToArray();
            
            // A present but unparsable SnpPosteriorFormatVer yields 0 and does not fall back to
            // ModelFileFormatVer.
            var snpModelFileFormatVer = headers.Has("SnpPosteriorFormatVer")
                ? headers.Get("SnpPosteriorFormatVer", int.Parse)
                : headers.Get("ModelFileFormatVer", int.Parse);

            // Neither key present, or an unparsable value, gives 0 from Get, which is mapped to
            // version 1 here.
            if (snpModelFileFormatVer == 0)
            {
                snpModelFileFormatVer = 1;
            }

            return new PriorsFileHeader
            {
                Guid = headers.Get("guid", Guid.Parse),
                CreateDate = headers.Get("create_date", ParseCreateDate),
                FormatVersion = snpModelFileFormatVer,
                DataOrder = headers.Get("data-order", s => s.Split(',')),
                ChipTypes = headers.GetMany("chip_type", s => s).ToArray(),
                LibSetName = headers.Get("lib_set_name", s => s),
                LibSetVersion = headers.Get("lib_set_version", s => s)
            };
        }

        private PriorsFileHeader()
        {
        }

        private static DateTime ParseCreateDate(string str)
        {
            // Expects an abbreviated day name, an abbreviated month name, a day without padding, a
            // 24-hour time and a four-digit year, all in invariant culture.
            return DateTime.ParseExact(str, "ddd MMM d H:mm:ss yyyy", CultureInfo.InvariantCulture);
        }
    }
    public static class HeadersCollectionExtensions
    {
        /// <summary>
        /// Key comparison here and in GetMany is exact and case-sensitive.
        /// </summary>
        public static bool Has(this IEnumerable<KeyValuePair<string, string>> headers, string key) => headers.Any(h => h.Key == key);

        public static T Get<T>(this IEnumerable<KeyValuePair<string, string>> headers, string key, Func<string, T> convert)
        {
            try
            {
                // SingleOrDefault throws when a key appears twice, and the catch below turns that
                // into the default value, just like a conversion failure.
                var header = headers.SingleOrDefault(h => h.Key.Equals(key));

                // The default pair has a null key, so any real header, even one with an empty
                // value, passes this check.
                if (!header.Equals(default(KeyValuePair<string, string>)))
                {
                    return convert(header.Value);
                }

                return default(T);
            }
            catch
            {
                return default(T);
            }
        }

        /// <summary>
        /// Returns every occurrence of a repeated key, such as several chip_type lines. Conversion
        /// is deferred until enumeration, and its exceptions are not caught.
        /// </summary>
        public static IEnumerable<T> GetMany<T>(this IEnumerable<KeyValuePair<string, string>> headers, string key, Func<string, T> convert)
        {
            return from h in headers where h.Key == key select convert(h.Value);
        }
    }
}
