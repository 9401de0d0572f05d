/*
 * A line segment from Start to End, with the pen used to stroke it.
 */
using System.Windows;
using System.Windows.Media;

namespace AGATHA_ResultViews.CNPlot.Rendering;

public class LineRenderModel
{
    public Point Start { get; set; }
    public Point End { get; set; }
    public Pen Pen { get; set; }
}
