/*
 * Each call draws straight into the caller's DrawingContext, so calls land in the order they are
 * made and later drawings cover earlier ones. The context belongs to the caller and must still be
 * open while this adapter draws.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace AGATHA_ResultViews.CNPlot.Rendering
{
    /// <summary>
    /// Renders the CN plot's models into a WPF drawing context.
    /// </summary>
    public class DrawingContextAdapter : IRenderingAdapter
    {
        private readonly DrawingContext _drawingContext;

        public DrawingContextAdapter(DrawingContext drawingContext)
        {
            _drawingContext = drawingContext;
        }

        public void RenderBorder(Brush brush, Rect inner, Rect outer)
        {
            // The outer rectangle minus the inner one, so only the frame between them is filled
            // and the inner area is left untouched.
            var border = new CombinedGeometry(GeometryCombineMode.Exclude, new RectangleGeometry(outer), new RectangleGeometry(inner));
            _drawingContext.DrawGeometry(brush, null, border);
        }

        public void FillRectangle(Brush brush, Rect rect)
        {
            _drawingContext.DrawRectangle(brush, null, rect);
        }

        public void RenderText(Orientation orientation, Point origin, FormattedText text)
        {
            if (orientation == Orientation.Vertical)
            {
                // Vertical text reads upwards from the origin.
                _drawingContext.PushTransform(new RotateTransform(-90, origin.X, origin.Y));
                _drawingContext.DrawText(text, origin);
                // Pop removes the rotation again, so later drawings are not turned.
                _drawingContext.Pop();
                return;
            }

            _drawingContext.DrawText(text, origin);
        }

        public void DrawLine(Pen pen, Point start, Point end)
        {
            _drawingContext.DrawLine(pen, start, end);
        }

        public void RenderBitmap(Rect viewport, WriteableBitmap bitmap)
        {
            _drawingContext.DrawImage(bitmap, viewport);
        }
    }
}
