namespace AGATHA_ResultViews.ClusterGraph
{
    public enum ClusterType
    {
        Diploid,
        Haploid,
        OTV
    }

    public enum ClusterGenoType
    {
        AA,
        BB,
        AB,
        A,
        B,
        OTV,
        Other
    }

    public enum ClusterModelType
    {
        Prior,
        Posterior
    }
}
