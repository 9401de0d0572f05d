/*
 * Declares the drawing primitives a plot uses: a border from inner and outer rectangles, filled
 * rectangles, oriented text, pen lines and a writeable bitmap in a viewport.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace AGATHA_ResultViews.CNPlot.Rendering
{
    public interface IRenderingAdapter
    {
        void RenderBorder(Brush brush, Rect inner, Rect outer);
        void FillRectangle(Brush brush, Rect rect);
        void RenderText(Orientation orientation, Point origin, FormattedText text);
        void DrawLine(Pen pen, Point start, Point end);
        void RenderBitmap(Rect viewport, WriteableBitmap bitmap);
    }
}
