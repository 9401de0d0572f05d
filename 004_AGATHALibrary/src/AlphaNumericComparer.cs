/*
 * Sorts strings naturally, so runs of digits compare by number value and not character by
 * character. Null or empty inputs return the results given to the constructor. Strings where
 * either side has no digit, and strings shaped like GUIDs, fall back to CompareTo. All other pairs
 * are cut into alternating runs of digits and non-digits, which are compared pair by pair.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace AGATHA_Library
{
    public class AlphaNumericComparer : IComparer<string>
    {
        /// <summary>
        /// Returned when only s1 is null or empty, while _emptyY is returned when only s2 is; their
        /// signs decide whether empty strings sort first or last.
        /// </summary>
        private readonly int _emptyX;
        private readonly int _emptyY;

        public AlphaNumericComparer(int emptyX, int emptyY)
        {
            _emptyX = emptyX;
            _emptyY = emptyY;
        }

        /// <summary>
        ///     Performs a comparison that sorts in an intuitive order that considers both number of digits,
        ///     and numerical values when sorting
        /// </summary>
        /// <param name="s1">The first object to compare.</param>
        /// <param name="s2">The second object to compare.</param>
        /// <returns>-1, 0, or 1 if s1 is less than, equal to, or greater than s2</returns>
        public int Compare(string s1, string s2)
        {
            if (string.IsNullOrEmpty(s1))
            {
                if (string.IsNullOrEmpty(s2))
                    return 0;
                return _emptyX;
            }

            if (string.IsNullOrEmpty(s2))
                return _emptyY;

            if (s1 == s2)
                return 0;


            // A string with no digits falls back to plain culture-aware CompareTo.
            var s1HasDigit = s1.Any(c => char.IsDigit(c));
            if (!s1HasDigit)
                return s1.CompareTo(s2);

            var s2HasDigit = s2.Any(c => char.IsDigit(c));
            if (!s2HasDigit)
                return s1.CompareTo(s2);

            // GUIDs are compared whole, so their hex digits are not split into numeric chunks.
            if (isGuid(s1) || isGuid(s2))
                return s1.CompareTo(s2);

            var s1Length = s1.Length;
            var s2Length = s2.Length;

            var s1Index = 0;
            var s2Index = 0;

            // Each pass cuts the next digit or non-digit run from both strings and compares the
            // two runs; the first unequal pair decides the result.
            while (s1Index < s1Length && s2Index < s2Length)
            {
                var c1 = s1[s1Index];
                var c2 = s2[s2Index];

                var s1str = new char[s1Length];
                var s1Count = 0;
                var s2str = new char[s2Length];
                var s2Count = 0;

                do
                {
                    s1str[s1Count++] = c1;
                    s1Index++;

                    if (s1Index >= s1Length) break;
                    c1 = s1[s1Index];
                } while (char.IsDigit(c1) == char.IsDigit(s1str[0]));

                do
                {
                    s2str[s2Count++] = c2;
                    s2Index++;
                    if (s2Index >= s2Length) break;

                    c2 = s2[s2Index];
                } while (char.IsDigit(c2) == char.IsDigit(s2str[0]));

                var str1 = new string(s1str, 0, s1Count);
                var str2 = new string(s2str, 0, s2Count);

                int result;
                // A run of up to 18 digits always fits in a long, so it compares by value. For
                // "a2" against "a10", "a" equals "a", then 2 < 10 gives -1. Longer runs, and a
                // digit run against a text run, use CompareTo.
                if (str1.Length <= 18 && str2.Length <= 18 && char.IsDigit(s1str[0]) && char.IsDigit(s2str[0]))
                {
                    var thisNumericChunk = long.Parse(str1);
                    var thatNumericChunk = long.Parse(str2);

                    result = thisNumericChunk.CompareTo(thatNumericChunk);
                }
                else
                {
                    result = str1.CompareTo(str2);
                }

                if (result != 0) return result;
            }

            // Reached when every compared pair was equal. For "x007" against "x7", 007 equals 7,
            // so the result is 4 - 2 = 2, which is not limited to -1, 0 or 1.
            return s1Length - s2Length;
        }

        #region Constants and Readonly

        private bool isGuid(string s)
        {
            return _regexGuid.IsMatch(s);
        }

        private static Regex _regexGuid =
            new Regex(
                "(?im)^[{(]?[0-9A-F]{8}[-]?(?:[0-9A-F]{4}[-]?){3}[0-9A-F]{12}[)}]?$");

        #endregion
    }
}
