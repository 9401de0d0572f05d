namespace AGATHA_ResultViews.Graph {

    /// <summary>
    /// Shared data source type between x-axis and y-axis
    /// </summary>
    public enum AxisDataType {

        /// <summary>
        /// Corresponds to Contrast columns
        /// </summary>
        SizeContrast,

        /// <summary>
        /// Corresponds to Allele columns
        /// </summary>
        Allele

    }

}
