namespace AGATHA_ResultViews.Graph
{
    /// <summary>
    /// Corresponds to the values on the graph dropdown
    /// </summary>
    [System.Serializable]
    public enum GraphType
    {
        /// <summary>
        /// Contrast(x axis) versus Signal(y axis) for a given sample file
        /// </summary>
        ClusterGraph,

        /// <summary>
        /// Based on two sets of data, 
        /// </summary>
        ScatterPlot,

        /// <summary>
        /// A plot of each genotype group mean on the x-axis and each probeset's log ratio values for the sample set on the y-axis.
        /// </summary>
        BoxPlot,

        /// <summary>
        /// A plate view of a comparison value for all the wells in a plate in color coded format
        /// </summary>
        PlateView,

        /// <summary>
        /// A plot of each probeset under the indicated gene or region on the x-axis 
        /// and the segments for the selected sample as well 
        /// as the possible copy numbers for the sample's gender and genotype including (if specified) the reference overlay sample type 
        /// on the y-axis.
        /// </summary>
        CNPlot,

        /// <summary>
        /// Same as cluster graph with corresponding allele values plotted
        /// </summary>
        SignalClusterGraph,

        /// <summary>
        /// A kernel density plot or a scatterplot showing everything from the upper quartile/corresponding quartile range down
        /// </summary>
        Log2Graph,       
        /// <summary>
        /// Principal component analysis plot of samples.
        /// </summary>
        Pca,

        /// <summary>
        /// similar to CN plot but show all CN on a given region at one time. 
        /// </summary>
        MegaRegionCNPlot,

        /// <summary>
        /// heat map
        /// </summary>
        HeatMap,

        /// <summary>
        /// The cluster graph's data shown as a table; its settings go to the cluster graph tab.
        /// </summary>
        Table
    }
}
