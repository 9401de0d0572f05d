/*
 * Gathers the distinct letters across all genotypes in first-seen order and returns them as an
 * array. For example, "AB" and "BC" give A, B and C.
 */
using System.Collections.Generic;
using System.Linq;

namespace AGATHA_ResultViews.ClusterGraph
{
    public static class AllelesEnumerator
    {
        public static IEnumerable<char> GetDistinctAlleles(IEnumerable<string> genotypes)
        {
            return genotypes.SelectMany(DistinctLetters).Distinct().ToArray();
        }

        private static IEnumerable<char> DistinctLetters(string genotype)
        {
            return genotype.Distinct();
        }
    }
}
