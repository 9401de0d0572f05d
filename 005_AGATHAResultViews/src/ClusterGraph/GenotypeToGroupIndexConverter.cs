using System;
using System.Collections.Generic;
using System.Linq;

namespace AGATHA_ResultViews.ClusterGraph
{
    /// <summary>
    /// Gives each genotype its slot in the genotype colour palette: the common genotypes take the
    /// fixed slots 0 to 9, any other genotype one of the slots 10 to 21 by its place among the
    /// other genotypes shown.
    /// </summary>
    internal static class GenotypeToGroupIndexConverter
    {
        private const int FirstFreeIndex = 10;
        private const int FreeIndexCount = 12;

        private static readonly string[] FixedGenotypes =
        {
            "AA", "A", "AB", "BB", "B", "NoCall", "NoCall_1", "ZeroCN", "OTV", "OTV_1"
        };

        /// <summary>
        /// The fixed slot of a common genotype, or the first free slot for any other one.
        /// </summary>
        public static int Convert(string genotype)
        {
            int index = Array.IndexOf(FixedGenotypes, genotype);
            return index >= 0 ? index : FirstFreeIndex;
        }

        /// <summary>
        /// The fixed slot of a common genotype; any other genotype takes the free slot of its
        /// place among the other genotypes of <paramref name="genotypes"/>, wrapping after 12.
        /// </summary>
        public static int Convert(string genotype, IEnumerable<string> genotypes)
        {
            int index = Array.IndexOf(FixedGenotypes, genotype);
            if (index >= 0)
                return index;

            var others = genotypes.Where(g => Array.IndexOf(FixedGenotypes, g) < 0).Distinct().ToList();
            int position = Math.Max(0, others.IndexOf(genotype));
            return FirstFreeIndex + position % FreeIndexCount;
        }
    }
}
