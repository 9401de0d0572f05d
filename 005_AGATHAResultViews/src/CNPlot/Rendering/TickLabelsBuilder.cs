/*
 * Base for tick label sequences. It holds the labels, tick lines, label offset and orientation.
 * Each enumeration builds a fresh TextRenderModelBuilder that pairs labels with lines, and the
 * subclass decides placement.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using AGATHA_ResultViews.Common;

namespace AGATHA_ResultViews.CNPlot.Rendering;

public abstract class TickLabelsBuilder : Enumerable<TextRenderModel>
{
    private readonly IEnumerable<FormattedText>   _labels;
    private readonly IEnumerable<LineRenderModel> _lines;
    private readonly double                       _offset;
    private readonly Orientation                  _orientation;

    protected TickLabelsBuilder(IEnumerable<FormattedText> labels, IEnumerable<LineRenderModel> lines, double offset, 
        Orientation orientation)
    {
        _labels = labels;
        _lines = lines;
        _offset = offset;
        _orientation = orientation;
    }

    /// <summary>
    /// Receives a tick line, its formatted label and the offset, and returns the point where the
    /// text is anchored.
    /// </summary>
    protected abstract Point CalculateTextOrigin(LineRenderModel line, FormattedText formattedText, double offset);

    public override IEnumerator<TextRenderModel> GetEnumerator()
    {
        return new TextRenderModelBuilder(_labels, _lines, _offset, _orientation, CalculateTextOrigin);
    }
}
