/*
 * Axis scaling state for a graph: an auto-scale flag, manual and automatic X and Y ranges, the
 * graph type, and the axis data type, which is the only settable member.
 */
using AGATHA_ResultViews.Graph;

namespace AGATHA_ResultViews.Scaling
{
    public interface IScaleSettingsInfo
    {
        bool AutoScale { get; }
        GraphRange RangeX { get; }
        GraphRange RangeY { get; }
        bool IsDataAxisTypeVisable { get; }
        AxisDataType AxisType { get; set; }
        GraphType GraphType { get; }
        GraphRange AutoRangeX { get; }
        GraphRange AutoRangeY { get; }
    }
}
