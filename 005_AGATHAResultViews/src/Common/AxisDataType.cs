namespace AGATHA_ResultViews.Common
{
    /// <summary>
    /// This enum use to identify the axis values type when calculate the range automatically
    /// </summary>
    public enum AxisDataType
    {
        /// <summary>
        /// Used to choose how an axis range is computed automatically.
        /// </summary>
        SizeContrast, Allele
    }
}
