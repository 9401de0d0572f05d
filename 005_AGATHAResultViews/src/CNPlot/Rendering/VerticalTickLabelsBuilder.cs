using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using AGATHA_ResultViews.CNPlot.Settings;

namespace AGATHA_ResultViews.CNPlot.Rendering;

/// <summary>
/// Tick labels for the vertical scale: horizontal text ending left of the tick line, centred on it.
/// </summary>
public class VerticalTickLabelsBuilder : TickLabelsBuilder
{
    public VerticalTickLabelsBuilder(IEnumerable<FormattedText> labels, IEnumerable<LineRenderModel> lines, ScaleSettings scaleSettings)
        : base(labels, lines, scaleSettings.LabelSettings.DistanceFromAxis, Orientation.Horizontal)
    {
    }

    protected override Point CalculateTextOrigin(LineRenderModel line, FormattedText formattedText, double offset)
    {
        return new Point(
            line.End.X - formattedText.Width - offset,
            line.End.Y - formattedText.Height / 2d);
    }
}
