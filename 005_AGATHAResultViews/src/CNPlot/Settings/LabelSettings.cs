/*
 * Label defaults: the default font, black text and a distance of 5 from the axis. After
 * construction, only the font object's own properties can change.
 */
using System.Windows.Media;

namespace AGATHA_ResultViews.CNPlot.Settings;

public class LabelSettings
{
    public FontSettings FontSettings      { get; }
    public double       DistanceFromAxis  { get; }    
    public Brush        Foreground        { get; }
    
    public LabelSettings()
    {
        DistanceFromAxis = 5d;
        FontSettings = new FontSettings();
        Foreground = Brushes.Black;
    }
}
