/*
 * Identifies graph kinds, e.g. MegaRegionCNPlot reported by MegaRegionCNPlotVM; marked
 * serializable.
 */
namespace AGATHA_ResultViews.Common
{
    [System.Serializable]
    public enum GraphType
    {
        ClusterGraph, 
        ScatterPlot, 
        BoxPlot, 
        PlateView, 
        CNPlot, 
        SignalClusterGraph, 
        Log2Graph, 
        Pca, 
        MegaRegionCNPlot 
    }
}
