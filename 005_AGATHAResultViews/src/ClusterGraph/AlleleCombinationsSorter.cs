/*
 * Orders combinations by how many times their letters occur across all calls, with the most
 * frequent first. OrderByDescending is stable, so ties keep input order. The result is lazy, and
 * calls is re-read for every combination.
 */
using System.Collections.Generic;
using System.Linq;

namespace AGATHA_ResultViews.ClusterGraph
{
    public class AlleleCombinationsSorter
    {
        public IEnumerable<string> Sort(IEnumerable<string> combinations, IEnumerable<string> calls)
        {
            return combinations
                .Select(combination => new {combination, occurrences = CountOccurrences(calls, combination)})
                .OrderByDescending(a => a.occurrences)
                .Select(a => a.combination);
        }

        /// <summary>
        /// For example, combination "AB" with calls "AA" and "AB" counts 2 + 0 + 1 + 1, which is 4.
        /// </summary>
        internal static int CountOccurrences(IEnumerable<string> calls, string combination)
        {
            return calls.Sum(call => TimesAllelesInCombinationOccursInCall(combination, call));
        }

        private static int TimesAllelesInCombinationOccursInCall(string combination, string call)
        {
            return combination.Sum(allele => TimesAlleleOccursInCall(call, allele));
        }

        private static int TimesAlleleOccursInCall(string call, char allele)
        {
            return call.Count(c => c == allele);
        }
    }
}
