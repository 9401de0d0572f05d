/*
 * Declares drawing a shape in System.Drawing bounds with WPF colours, border optional, and a
 * selection mark.
 */
using AGATHA_ResultViews.ShapeManager;
using System.Drawing;
using Color = System.Windows.Media.Color;

namespace AGATHA_ResultViews.Common
{
    public interface IShapeRenderer
    {
        void DrawShape(Rectangle bounds, Color color, Color? borderColor, GraphShape shape);
        void DrawSelection(Point pt);
    }
}
