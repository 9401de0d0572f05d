/*
 * Exposes the border thickness and brush, background brush and viewport rectangle of a plot
 * control.
 */
using System.Windows;
using System.Windows.Media;

namespace AGATHA_ResultViews.CNPlot.Settings
{
    public interface IControlInfo
    {
        Thickness BorderThickness { get; }
        Brush BorderBrush { get; }
        Rect Viewport { get; }
        Brush Background { get; }
    }
}
