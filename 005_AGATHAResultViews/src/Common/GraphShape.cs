/*
 * Named point shapes; Circle is 0 and each later member counts up by one.
 */
namespace AGATHA_ResultViews.Common
{
    public enum GraphShape
    {
        Circle = 0,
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
