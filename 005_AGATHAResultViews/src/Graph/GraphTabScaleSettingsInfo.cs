/*
 * Read-through adapter that exposes a GraphTabVM's scaling state as IScaleSettingsInfo without
 * copying it, so every getter reflects the view model's current values. AxisType is the only
 * property that also writes back to the view model.
 */
using System;
using AGATHA_ResultViews.Scaling;

namespace AGATHA_ResultViews.Graph
{
    internal class GraphTabScaleSettingsInfo : IScaleSettingsInfo
    {
        private readonly GraphTabVM _graph;

        public Boolean AutoScale
        {
            get { return _graph.AutoScale; }
        }

        public GraphRange RangeX
        {
            get { return _graph.RangeX; }
        }

        public GraphRange RangeY
        {
            get { return _graph.RangeY; }
        }

        public Boolean IsDataAxisTypeVisable
        {
            get { return _graph.IsDataAxisTypeVisable; }
        }

        public GraphType GraphType
        {
            get { return _graph.GraphType; }
        }

        public GraphRange AutoRangeX
        {
            get { return _graph.AutoRangeX; }
        }

        public GraphRange AutoRangeY
        {
            get { return _graph.AutoRangeY; }
        }

        public AxisDataType AxisType
        {
            get { return _graph.AxisType; }
            set { _graph.AxisType = value; }
        }

        public GraphTabScaleSettingsInfo(GraphTabVM graph)
        {
            _graph = graph;
        }
    }
}
