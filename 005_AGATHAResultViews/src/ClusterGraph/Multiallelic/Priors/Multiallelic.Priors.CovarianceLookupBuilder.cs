/*
 * Converts a flattened upper-triangular covariance matrix into a dictionary keyed by allele pairs.
 * The matrix is stored row by row with the diagonal included, and only the off-diagonal entries
 * are kept.
 */
using System.Collections.Generic;

namespace AGATHA_ResultViews.ClusterGraph.Multiallelic.Priors
{
    public static class CovarianceLookupBuilder
    {
        public static IDictionary<string, double> Build(double[] covariance, int numAlleles)
        {
            var alleles = AllelesEnumerator.Enumerate(numAlleles);
            var result = new Dictionary<string, double>();

            var index = 0;
            for (var row = 0; row < alleles.Length; row++)
            {
                // Starting the column at the row walks only the upper triangle, so each pair
                // appears once and always in ascending letter order ("AB", never "BA").
                for (var column = row; column < alleles.Length; column++)
                {
                    var firstAllele = alleles[row];
                    var secondAllele = alleles[column];

                    if (firstAllele != secondAllele)
                    {
                        var pair = MakePair(firstAllele, secondAllele);

                        result.Add(pair, covariance[index]);
                    }

                    // The index also advances on diagonal cells, which skips over the variances;
                    // with 3 alleles the array reads AA,AB,AC,BB,BC,CC, giving AB=1, AC=2, BC=4.
                    index++;
                }
            }

            return result;
        }

        private static string MakePair(char firstAllele, char secondAllele)
        {
            return firstAllele.ToString() + secondAllele;
        }
    }
}
