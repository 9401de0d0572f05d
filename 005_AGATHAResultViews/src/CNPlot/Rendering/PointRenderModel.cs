/*
 * Drawing data for one point: integer bounds and location as System.Drawing types, WPF colours,
 * shape, selection flag and the source tag.
 */
using System.Drawing;
using System.Windows.Media;
using AGATHA_ResultViews.ShapeManager;

namespace AGATHA_ResultViews.CNPlot.Rendering;

public struct PointRenderModel
{
    public Rectangle Bounds { get; set; }
    public GraphShape Shape { get; set; }
    public System.Windows.Media.Color Color { get; set; }
    public System.Windows.Media.Color? BorderColor { get; set; }
    public object Tag { get; set; }
    public Point Location { get; set; }
    public bool IsSelected { get; set; }
}
