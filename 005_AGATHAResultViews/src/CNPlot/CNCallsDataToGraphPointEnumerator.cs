/*
 * Wraps an enumerator of CNCallsData so each item is turned into a GraphPoint. The point's
 * position, fill and border colors, shape and selection state come from pluggable providers. Only
 * the coordinates provider has no fallback; color, shape and selection providers left null are
 * replaced by default implementations.
 */
using System;
using System.Collections.Generic;
using AGATHA_ResultViews.CNPlot.Rendering;
using DataAccess.TextFile;

namespace AGATHA_ResultViews.CNPlot
{
    internal class CNCallsDataToGraphPointEnumerator : ConvertEnumerator<CNCallsData, GraphPoint>
    {
        private readonly IGraphPointCoordinatesProvider _coordinatesProvider;
        private readonly IGraphPointColorProvider _colorProvider;
        private readonly IGraphPointShapeProvider _shapeProvider;
        private readonly IGraphPointSelectionProvider _selectionProvider;

        public CNCallsDataToGraphPointEnumerator(IEnumerator<CNCallsData> source, IGraphPointCoordinatesProvider coordinatesProvider, IGraphPointColorProvider colorProvider = null, IGraphPointShapeProvider shapeProvider = null, IGraphPointSelectionProvider selectionProvider = null)
            : base(source)
        {
            // The coordinates provider is stored as given, so a null here only fails with
            // NullReferenceException when the first item is converted.
            _coordinatesProvider = coordinatesProvider;
            _colorProvider = colorProvider ?? new DefaultGraphPointColorProvider();
            _shapeProvider = shapeProvider ?? new DefaultGraphPointShapeProvider();
            _selectionProvider = selectionProvider ?? new DefaultGraphPointSelectionProvider();
        }

        protected override GraphPoint Convert(CNCallsData current)
        {
            // Every provider receives the same CNCallsData object, and the CN providers read its
            // Tag as a RowVM. The GraphPoint's own Tag is the CNCallsData itself, not that RowVM,
            // so code reading a point's Tag must unwrap one more level to reach the row.
            return new GraphPoint
            {
                X = _coordinatesProvider.GetXValue(current),
                Y = _coordinatesProvider.GetYValue(current),
                Color = _colorProvider.GetColor(current),
                BorderColor = _colorProvider.GetBorderColor(current),
                Shape = _shapeProvider.GetShape(current),
                IsSelected = _selectionProvider.IsSelected(current),
                Tag = current
            };
        }
    }
}
