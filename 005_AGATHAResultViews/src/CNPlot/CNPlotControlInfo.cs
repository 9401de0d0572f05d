/*
 * Exposes a WPF control's border thickness, border brush, background and size through
 * IControlInfo, reading each value from the control on every access rather than storing copies.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using AGATHA_ResultViews.CNPlot.Settings;

namespace AGATHA_ResultViews.CNPlot;

public class CNPlotControlInfo : IControlInfo
{
    private readonly Control _control;

    public Thickness BorderThickness => _control.BorderThickness;
    public Brush     BorderBrush     => _control.BorderBrush;
    /// <summary>
    /// A rectangle at origin 0,0 sized to the control's current RenderSize.
    /// </summary>
    public Rect      Viewport        => new Rect(_control.RenderSize);
    public Brush     Background      => _control.Background;

    public CNPlotControlInfo(Control control)
    {
        _control = control;
    }
}
