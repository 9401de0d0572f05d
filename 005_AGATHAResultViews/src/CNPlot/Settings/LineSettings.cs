/*
 * A line style defaulting to a solid black stroke of thickness 1. GetPen builds a new Pen from the
 * current values each time.
 */
using System.Windows.Media;

namespace AGATHA_ResultViews.CNPlot.Settings;

public class LineSettings
{
    public Brush Brush { get; set; }
    public double Thickness { get; set; }
    public DashStyle DashStyle { get; set; }

    public LineSettings()
    {
        Brush = Brushes.Black;
        Thickness = 1d;
        DashStyle = DashStyles.Solid;
    }

    public Pen GetPen()
    {
        var pen = new Pen(Brush, Thickness)
        {
            DashStyle = DashStyle
        };
        // A frozen pen cannot be modified and can be shared across threads.
        pen.Freeze();
        return pen;
    }
}
