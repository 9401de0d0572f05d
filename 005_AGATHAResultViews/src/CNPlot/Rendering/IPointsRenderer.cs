/*
 * Declares a renderer that draws a sequence of point render models.
 */
using System.Collections.Generic;

namespace AGATHA_ResultViews.CNPlot.Rendering
{
    public interface IPointsRenderer
    {
        void Render(IEnumerable<PointRenderModel> points);
    }
}
