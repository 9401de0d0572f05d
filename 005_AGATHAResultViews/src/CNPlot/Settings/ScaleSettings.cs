/*
 * Groups the tick, tick label and axis label settings. Axis labels start from the label defaults
 * but use bold weight, set through a nested initializer on the existing FontSettings object.
 */
using System.Windows;

namespace AGATHA_ResultViews.CNPlot.Settings;

public class ScaleSettings
{
    public TickSettings  TickSettings  { get; }
    public LabelSettings LabelSettings { get; }
    public LabelSettings AxisLabelSettings { get; }

    public ScaleSettings()
    {
        LabelSettings = new LabelSettings();
        TickSettings = new TickSettings();
        AxisLabelSettings = new LabelSettings
        {
            FontSettings =
            {
                FontWeight = FontWeights.Bold
            }
        };
    }
}
