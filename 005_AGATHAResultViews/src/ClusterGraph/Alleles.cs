/*
 * Immutable holder of two allele strings and an allele count, set only in the constructor.
 */
namespace AGATHA_ResultViews.ClusterGraph
{
    public class Alleles
    {
        public string X { get; }
        public string Y { get; }
        public int NumAlleles { get; }
        
        public Alleles(string x, string y, int numAlleles)
        {
            X = x;
            Y = y;
            NumAlleles = numAlleles;
        }
    }
}
