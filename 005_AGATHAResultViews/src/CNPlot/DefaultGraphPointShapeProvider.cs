/*
 * Shape provider that draws every point as a circle, regardless of its data.
 */
using AGATHA_ResultViews.ShapeManager;

namespace AGATHA_ResultViews.CNPlot
{
    public class DefaultGraphPointShapeProvider : IGraphPointShapeProvider
    {
        public GraphShape GetShape(object data)
        {
            return GraphShape.Circle;
        }
    }
}
