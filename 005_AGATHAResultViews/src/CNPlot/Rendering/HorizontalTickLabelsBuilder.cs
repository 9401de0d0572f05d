/*
 * Places tick labels for the horizontal scale, passing vertical orientation to the base class.
 * Each label is positioned from the start of its tick line.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using AGATHA_ResultViews.CNPlot.Settings;

namespace AGATHA_ResultViews.CNPlot.Rendering;

public class HorizontalTickLabelsBuilder : TickLabelsBuilder
{
    public HorizontalTickLabelsBuilder(IEnumerable<FormattedText> labels, IEnumerable<LineRenderModel> lines, ScaleSettings scaleSettings) 
        : base(labels, lines, scaleSettings.LabelSettings.DistanceFromAxis, Orientation.Vertical)
    {
    }

    protected override Point CalculateTextOrigin(LineRenderModel line, FormattedText formattedText, double offset)
    {
        // X moves left by half the text height. Y moves down by the text width plus the label
        // distance.
        return new Point(
            line.Start.X - formattedText.Height / 2d, 
            line.Start.Y + formattedText.Width + offset);
    }
}
