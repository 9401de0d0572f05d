/*
 * Tick defaults: length 5, placed inside, drawn with the default solid black line of thickness 1.
 */
namespace AGATHA_ResultViews.CNPlot.Settings;

public class TickSettings
{
    public double              Length       { get; set; }
    public TickPosition        Placement    { get; set; }
    public LineSettings        LineSettings { get; set; }

    public TickSettings()
    {
        LineSettings = new LineSettings();
        Placement = TickPosition.Inside;
        Length = 5d; 
    }
}
