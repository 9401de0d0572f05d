/*
 * Picks the diagonal variances out of a flattened upper-triangular covariance array and keys them
 * by allele letter.
 */
using System.Collections.Generic;

namespace AGATHA_ResultViews.ClusterGraph.Multiallelic.Priors
{
    public static class VarianceLookupBuilder
    {
        public static IDictionary<string, double> Build(double[] variances, int numAlleles)
        {
            var alleles = AllelesEnumerator.Enumerate(numAlleles);
            var result = new Dictionary<string, double>();
            
            var column = 0;
            for (var row = 0; row < alleles.Length; row++)
            {
                var allele = alleles[row];

                var key = allele.ToString();
                var value = variances[column];

                result.Add(key, value);

                // Row r of the triangle holds numAlleles - r entries, so this jump lands on the
                // next diagonal; with 3 alleles it reads indexes 0, 3 and 5 for A, B and C.
                column += numAlleles - row;
            }

            return result;
        }
    }
}
