/*
 * Builds allele pairs from genotype call strings. The distinct genotypes in the calls are split
 * into distinct allele letters, and those letters are paired up. The pairs are ordered by how
 * often their letters appear in the calls and wrapped as AllelePair objects.
 */
using System.Collections.Generic;
using System.Linq;

namespace AGATHA_ResultViews.ClusterGraph
{
    public class AllelePairsFactory
    {
        private readonly GenotypesEnumerator _genotypesEnumerator;
        private readonly AlleleCombinationsEnumerator _combinationsEnumerator;
        private readonly AlleleCombinationsSorter _combinationsSorter;

        public AllelePairsFactory()
        {
            _genotypesEnumerator = new GenotypesEnumerator();
            _combinationsEnumerator = new AlleleCombinationsEnumerator();
            _combinationsSorter = new AlleleCombinationsSorter();
        }

        public IEnumerable<AllelePair> Create(string[] calls)
        {
            var distinctAlleles = AllelesEnumerator.GetDistinctAlleles(_genotypesEnumerator.EnumerateDistinctGenotypes(calls, new string[0]));
            // An empty allele set throws here, when Create is called, because Enumerate indexes
            // alleles[0] outside any iterator.
            var combinationsNotSorted = _combinationsEnumerator.Enumerate(distinctAlleles.ToArray());
            var allelePairs = _combinationsSorter.Sort(combinationsNotSorted, calls);

            // The returned sequence is lazy. Each enumeration sorts again and creates new
            // AllelePair objects.
            return allelePairs.Select(combination => new AllelePair(combination));
        }
    }
}
