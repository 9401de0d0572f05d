/*
 * Chooses a point's plot shape by passing the RowVM in the CNCallsData Tag to the shape manager.
 * The shape therefore follows whatever the manager assigns to that row.
 */
using AGATHA_ResultViews.ShapeManager;
using AGATHA_ResultViews.Table.Row;
using DataAccess.TextFile;

namespace AGATHA_ResultViews.CNPlot
{
    internal class CNCallsShapeProvider : IGraphPointShapeProvider
    {
        private readonly ShapeManagerVM _shapeManager;

        public CNCallsShapeProvider(ShapeManagerVM shapeManager)
        {
            _shapeManager = shapeManager;
        }

        public GraphShape GetShape(object data)
        {
            var callsData = (CNCallsData)data;
            return _shapeManager.GetShape((RowVM)callsData.Tag);
        }
    }
}
