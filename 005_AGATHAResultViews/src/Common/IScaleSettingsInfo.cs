namespace AGATHA_ResultViews.Common
{
    /// <summary>
    /// All Graph VM that will apply the Scale Settings must implement by this interface.
    /// ScaleSettingsVM interact with all Graph VM through this interface.
    /// </summary>
    public interface IScaleSettingsInfo
    {
        /// <summary>
        /// When true, the ranges come from the data rather than from user settings.
        /// </summary>
        bool AutoScale { get; }
        GraphRange RangeX { get; }
        GraphRange RangeY { get; }
        /// <summary>
        /// Controls whether the axis data type choice is shown in the scale settings.
        /// </summary>
        bool IsDataAxisTypeVisable { get; }
        AxisDataType AxisType { get; set; }
        GraphType GraphType { get; }
        
        /// <summary>
        /// This graph range will use when the EnforceRangeLimit in the ScaleSetting is turned On.
        /// The range will calculate automatically depend on the graph. However, this range is an uncap
        /// (uncappped, range that didn't pass through the Limit Range). Beware of this when calculate this range.
        /// </summary>
        GraphRange AutoRangeX { get; }
        GraphRange AutoRangeY { get; }
    }
}
