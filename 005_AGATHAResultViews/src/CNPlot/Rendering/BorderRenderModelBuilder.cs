/*
 * Turns a border rectangle into three things: its outer edge, an inner edge inset by the control's
 * border thickness, and the control's border brush. The adapter then paints the band between the
 * two edges.
 */
using System.Windows;
using System.Windows.Media;
using AGATHA_ResultViews.CNPlot.Settings;

namespace AGATHA_ResultViews.CNPlot.Rendering;

public struct BorderRenderModel
{
    public Rect  Inner { get; set; }
    public Rect  Outer { get; set; }
    public Brush Brush { get; set; }
}

public class BorderRenderModelBuilder
{
    private readonly IControlInfo _controlInfo;

    public BorderRenderModelBuilder(IControlInfo controlInfo)
    {
        this._controlInfo = controlInfo;
    }

    public BorderRenderModel Build(Rect borderRect)
    {
        return new BorderRenderModel
        {
            Inner = CalculateBorderInnerRect(borderRect), 
            Outer = CalculateBorderOuterRect(borderRect),
            Brush = _controlInfo.BorderBrush
        };
    }

    /// <summary>
    /// Each side is inset by its own thickness, and the size is clamped at zero. A 100x50 rect with
    /// thickness 2,1,2,1 moves by (+2,+1) and becomes 96x48. A border wider than the rect gives
    /// width 0.
    /// </summary>
    private Rect CalculateBorderInnerRect(Rect borderRect)
    {
        var borderThickness = _controlInfo.BorderThickness;
        
        var horizontalBorderThickness = borderThickness.Left + borderThickness.Right;
        var verticalBorderThickness = borderThickness.Bottom + borderThickness.Top;
        var innerWidth = borderRect.Width - horizontalBorderThickness;
        var innerHeight = borderRect.Height - verticalBorderThickness;
        return new Rect(
            new Point(borderRect.Left + borderThickness.Left, borderRect.Top + borderThickness.Top),
            new Size(innerWidth < 0 ? 0 : innerWidth, innerHeight < 0 ? 0 : innerHeight));
    }

    private static Rect CalculateBorderOuterRect(Rect borderRect)
    {
        // The result has the same corner and size as the input.
        return new Rect(borderRect.TopLeft, borderRect.Size);
    }
}
