/*
 * Seventeen marker shapes for graph points; declaration order sets each member's integer value.
 */
namespace AGATHA_ResultViews.ShapeManager
{
    public enum GraphShape
    {
        Circle,
        Rect,
        Triangle,
        UpsideDown_Triangle,
        Diamond,
        XMark,
        Pentagon,
        Hexagon,
        Heart,
        PlusSign,
        MShape,
        HourGlass,
        Box,
        Sphere,
        Pipe,
        Pyramid,
        Arrow
    }
}
