/*
 * Turns a scale model into lines and texts ready to draw. The labels and captions are formatted
 * first, because their measured sizes are taken off the viewport to give the graph area. Tick
 * lines are then placed along the edges of that area, and the tick labels are placed from those
 * lines, so this order of steps is needed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using AGATHA_ResultViews.CNPlot.Model;

namespace AGATHA_ResultViews.CNPlot.Rendering;

/// <summary>
/// Lays out a plot's scales: the title on top, the value scale (ticks, labels, caption) on the
/// left, the barcode scale (ticks, rotated labels, caption) at the bottom; the graph area is what
/// remains of the viewport.
/// </summary>
public class ScaleRenderModelBuilder
{
    public ScaleRenderModel Build(ScaleModel scale)
    {
        var settings = scale.ScaleSettings;
        var tickFormatter = new TickLabelFormatter(settings);
        var captionFormatter = new ScaleLabelFormatter(settings);

        var hLabels = new FormattedTextEnumerable(scale.HTicks.Select(t => t.Label), tickFormatter).ToList();
        var vLabels = new FormattedTextEnumerable(scale.VTicks.Select(t => t.Label), tickFormatter).ToList();
        var hCaption = captionFormatter.Format(scale.HAxisLabel);
        var vCaption = captionFormatter.Format(scale.VAxisLabel);
        var title = captionFormatter.Format(scale.Title);

        // The room a tick and its label gap take beside an axis: a tick length of 5 and a distance
        // of 3 reserve 8 units.
        var tickSpace = settings.TickSettings.Length + settings.LabelSettings.DistanceFromAxis;
        // Barcode labels are drawn turned, so their width is what they take vertically.
        var hLabelsHeight = hLabels.Count == 0 ? 0 : hLabels.Max(t => t.Width);
        var vLabelsWidth = vLabels.Count == 0 ? 0 : vLabels.Max(t => t.Width);

        // An empty Rect has infinite and negative sizes, so it is replaced by a zero rectangle to
        // keep the sums below finite.
        var viewport = scale.Viewport.IsEmpty ? new Rect(0, 0, 0, 0) : scale.Viewport;
        var left = viewport.Left + vCaption.Height + vLabelsWidth + tickSpace;
        var top = viewport.Top + title.Height + settings.LabelSettings.DistanceFromAxis;
        var bottomSpace = hCaption.Height + hLabelsHeight + tickSpace;
        var right = viewport.Right - settings.LabelSettings.DistanceFromAxis;
        // Width and height are clamped at zero, because Rect throws on negative sizes: a viewport
        // 100 wide whose left margin is 120 gives a zero-width graph area.
        var graphArea = new Rect(left, top, Math.Max(0, right - left), Math.Max(0, viewport.Bottom - bottomSpace - top));

        var hTickLines = new HorizontalTickLinesBuilder(new Rect(graphArea.Left, graphArea.Bottom + settings.TickSettings.Length, graphArea.Width, 0), scale.HTicks, settings.TickSettings).ToList();
        var vTickLines = new VerticalTickLinesBuilder(graphArea, scale.VTicks, settings.TickSettings).ToList();

        var labels = new List<TextRenderModel>();
        labels.AddRange(new HorizontalTickLabelsBuilder(hLabels, hTickLines, settings));
        labels.AddRange(new VerticalTickLabelsBuilder(vLabels, vTickLines, settings));
        // The bottom caption gets the strip from the graph area down to the viewport's bottom, and
        // the left caption gets the strip to the left of the graph area.
        labels.AddRange(new AxisLabelsBuilder(
            new Rect(graphArea.Left, graphArea.Bottom, graphArea.Width, Math.Max(0, viewport.Bottom - graphArea.Bottom)),
            new Rect(viewport.Left, graphArea.Top, Math.Max(0, graphArea.Left - viewport.Left), graphArea.Height),
            hCaption, vCaption).Build());
        // The title is centred over the graph area, not over the whole viewport.
        labels.Add(new TextRenderModel
        {
            Orientation = Orientation.Horizontal,
            Text = title,
            Origin = new Point(graphArea.Left + graphArea.Width / 2 - title.Width / 2, viewport.Top)
        });

        return new ScaleRenderModel
        {
            GraphArea = graphArea,
            Lines = hTickLines.Concat(vTickLines).ToList(),
            Labels = labels
        };
    }

    /// <summary>
    /// The ToList calls above enumerate this once, so the same formatted labels are both measured
    /// and drawn.
    /// </summary>
    private class FormattedTextEnumerable : AGATHA_ResultViews.Common.Enumerable<FormattedText>
    {
        private readonly IEnumerable<string> _texts;
        private readonly ITextFormatter _formatter;

        public FormattedTextEnumerable(IEnumerable<string> texts, ITextFormatter formatter)
        {
            _texts = texts;
            _formatter = formatter;
        }

        public override IEnumerator<FormattedText> GetEnumerator()
        {
            return new FormattedTextEnumerator(_texts, _formatter);
        }
    }
}
