/*
 * Presents a GraphTabVM as an IScaleSettingsInfo by forwarding every member to the wrapped graph.
 * Values are read live at each access rather than captured once, and setting AxisType writes
 * straight through to the graph.
 */
namespace AGATHA_ResultViews.Common
{
    internal class GraphTabScaleSettingsInfo : IScaleSettingsInfo
    {
        private readonly GraphTabVM _graph;

        public bool AutoScale => _graph.AutoScale;

        public GraphRange RangeX => _graph.RangeX;

        public GraphRange RangeY => _graph.RangeY;

        public bool IsDataAxisTypeVisable => _graph.IsDataAxisTypeVisable;

        public GraphType GraphType => _graph.GraphType;

        public GraphRange AutoRangeX => _graph.AutoRangeX;

        public GraphRange AutoRangeY => _graph.AutoRangeY;

        public AxisDataType AxisType { get => _graph.AxisType; set => _graph.AxisType = value; }

        public GraphTabScaleSettingsInfo(GraphTabVM graph)
        {
            _graph = graph;
        }
    }
}
