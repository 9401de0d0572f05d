/*
 * Walks label texts and tick lines in lockstep, pairing each label with the current line. A
 * caller-supplied function computes the text origin for each pair. The line enumerator is
 * advanced, reset and disposed from the base class hooks to keep it in step with the labels.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace AGATHA_ResultViews.CNPlot.Rendering;

internal class TextRenderModelBuilder : ConvertEnumerator<FormattedText, TextRenderModel>
{
    private readonly double                                                  _offset;
    private readonly IEnumerator<LineRenderModel>                            _lines;
    private readonly Func<LineRenderModel, FormattedText, double, Point>     _calculateOriginFunc;
    private readonly Orientation                                             _orientation;

    public TextRenderModelBuilder(IEnumerable<FormattedText> labels, IEnumerable<LineRenderModel> lines,
        double offset, Orientation orientation, Func<LineRenderModel, FormattedText, double, Point> calculateOriginFunc) 
        : base(labels.GetEnumerator())
    {
        _offset = offset;
        _orientation = orientation;
        _calculateOriginFunc = calculateOriginFunc;
        _lines = lines.GetEnumerator();
    }

    protected override void OnMoveNext()
    {
        // Keeps the line enumerator in step with the label enumerator, so Convert reads the
        // matching line.
        _lines.MoveNext();
    }

    protected override void OnReset()
    {
        _lines.Reset();
    }

    protected override void OnDispose()
    {
        _lines?.Dispose();
    }

    protected override TextRenderModel Convert(FormattedText current)
    {
        var temp = current;
        // The origin depends on the current line, the text's measured size and the fixed offset.
        var origin = _calculateOriginFunc.Invoke(_lines.Current, temp, _offset);

        return CreateTextRenderModel(temp, origin, _orientation);
    }

    private static TextRenderModel CreateTextRenderModel(FormattedText formattedText, Point origin, Orientation orientation)
    {
        return new TextRenderModel
        {
            Orientation = orientation,
            Text = formattedText,
            Origin = origin
        };
    }
}
