/*
 * Declares SNP ID lookups returning locations as long arrays.
 */
namespace AGATHA_ResultViews.ClusterGraph
{
    public interface IProbabilitiesFileIndex
    {
        bool IndexContains(string snpId);

        long[] GetLocation(string snpId);
    }
}
