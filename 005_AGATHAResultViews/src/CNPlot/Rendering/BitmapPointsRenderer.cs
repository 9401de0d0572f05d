/*
 * Draws points into an off-screen bitmap sized to the viewport, then hands that bitmap to the
 * rendering adapter to place over the same viewport rectangle.
 */
using System.Windows;
using AGATHA_ResultViews.Common;

namespace AGATHA_ResultViews.CNPlot.Rendering;

public class BitmapPointsRenderer : PointsRendererBase
{
    public BitmapPointsRenderer(Rect viewport, IRenderingAdapter renderingAdapter)
    {
        Viewport = viewport;
        RenderingAdapter = renderingAdapter;
    }

    protected override void OutputRenderingTo(IShapeRenderer renderer, IRenderingAdapter renderingAdapter)
    {
        // The cast relies on the renderer having come from CreateShapeRenderer below.
        renderingAdapter.RenderBitmap(Viewport, ((BitmapShapeRenderer)renderer).GetBitmap());
    }

    protected override IShapeRenderer CreateShapeRenderer()
    {
        return new BitmapShapeRenderer(
            System.Windows.Media.Imaging.BitmapFactory.New(
                (int)Viewport.Width, 
                (int)Viewport.Height));
    }
}
