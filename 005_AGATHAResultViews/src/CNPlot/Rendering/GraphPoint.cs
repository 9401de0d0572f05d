/*
 * A mutable point value carrying coordinates, fill colour, optional border colour, shape,
 * selection flag and an arbitrary tag. The copy constructor lets the enumerators produce altered
 * copies using initializers.
 */
using System.Windows.Media;
using AGATHA_ResultViews.ShapeManager;

namespace AGATHA_ResultViews.CNPlot.Rendering;

public struct GraphPoint
{
    public double X { get; set; }
    public double Y { get; set; }
    public Color? BorderColor { get; set; }
    public Color Color { get; set; }
    public GraphShape Shape { get; set; }
    public object Tag { get; set; }
    public bool IsSelected { get; set; }

    public GraphPoint(GraphPoint source)
    {
        X = source.X;
        Y = source.Y;
        BorderColor = source.BorderColor;
        Color = source.Color;
        Shape = source.Shape;
        Tag = source.Tag;
        IsSelected = source.IsSelected;
    }
}
