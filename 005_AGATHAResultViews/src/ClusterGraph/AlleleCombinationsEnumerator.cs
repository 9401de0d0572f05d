/*
 * Turns allele letters into two-letter combination strings, either every unordered pair in input
 * order or, for a single allele, a pairing with A.
 */
using System.Collections.Generic;
using System.Linq;

namespace AGATHA_ResultViews.ClusterGraph
{
    public class AlleleCombinationsEnumerator
    {
        public IEnumerable<string> Enumerate(params char[] alleles)
        {
            // For example, 'A','B','C' gives AB, AC and BC. A lone 'C' gives "AC" and a lone 'A'
            // gives "AB". An empty array throws IndexOutOfRangeException at alleles[0].
            return alleles.Length >= 2
                ? EnumerateCombinations(alleles).ToArray()
                : new[] { alleles[0] != 'A' ? "A" + alleles[0] : "AB" };
        }

        private static IEnumerable<string> EnumerateCombinations(IReadOnlyList<char> alleles)
        {
            for (var i = 0; i < alleles.Count - 1; ++i)
                for (var j = i + 1; j < alleles.Count; ++j)
                    yield return alleles[i] + alleles[j].ToString();
        }
    }
}
