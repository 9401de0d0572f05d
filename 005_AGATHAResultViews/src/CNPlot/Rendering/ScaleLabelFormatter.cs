/*
 * Formats axis titles with the axis-label typeface, while font size and colour still come from the
 * tick label settings.
 */
using AGATHA_ResultViews.CNPlot.Settings;

namespace AGATHA_ResultViews.CNPlot.Rendering;

public class ScaleLabelFormatter : TickLabelFormatter
{
    public ScaleLabelFormatter(ScaleSettings scaleSettings) : base(scaleSettings)
    {
    }

    protected override FontSettings GetFontSettings()
    {
        return ScaleSettings.AxisLabelSettings.FontSettings;
    }
}
