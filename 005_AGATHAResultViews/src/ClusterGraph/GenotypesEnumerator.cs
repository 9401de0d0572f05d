/*
 * Lists each distinct call once, most frequent first, and then regroups the list for display. The
 * top block is sorted alphabetically and the rest alphabetically after it. Cluster names not
 * already present are appended last.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace AGATHA_ResultViews.ClusterGraph
{
    public class GenotypesEnumerator
    {
        public string[] EnumerateDistinctGenotypes(IList<string> calls, string[] clusters = null)
        {
            // Sorting by name before the stable count sort makes calls with equal counts keep
            // alphabetical order.
            string[] sortedResult = calls.OrderBy(Alphabetical)
                .Select(call => new
                {
                    call,
                    occurrences = calls.Count(OccurrencesOf(call))
                })
                .OrderByDescending(a => a.occurrences)
                .Select(a => a.call).Distinct().ToArray();

            // With 12 or more distinct calls, the 10 most frequent lead. With fewer, Take(12)
            // takes all of them, so the whole list is simply alphabetical.
            int index = sortedResult.Length >= 12 ? 10 : 12;
            var firstPart = sortedResult.Take(index).OrderBy(Alphabetical);
            var secondPart = sortedResult.Skip(index).OrderBy(Alphabetical);
            return firstPart.Concat(secondPart).Concat(clusters ?? Enumerable.Empty<string>())
                .Distinct().ToArray();
        }

        private static Func<string, bool> OccurrencesOf(string call)
        {
            return c => c == call;
        }

        private static string Alphabetical(string str)
        {
            return str;
        }
    }
}
