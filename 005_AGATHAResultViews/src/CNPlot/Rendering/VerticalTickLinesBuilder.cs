/*
 * Places each tick as a horizontal line at the left edge of a bounds rectangle. The tick value is
 * multiplied by the bounds height over the length of the ticks' value range and measured up from
 * the bottom edge. Each enumeration starts a new TickLinesEnumerator over the same ticks, and
 * every line shares the one pen built here.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using AGATHA_ResultViews.CNPlot.Model;
using AGATHA_ResultViews.CNPlot.Settings;
using AGATHA_ResultViews.Common;

namespace AGATHA_ResultViews.CNPlot.Rendering;

/// <summary>
/// Tick lines of the vertical scale, going left from the graph area's left edge; values grow
/// upwards from the bottom edge.
/// </summary>
public class VerticalTickLinesBuilder : Enumerable<LineRenderModel>
{
    private readonly Rect              _bounds;
    private readonly IEnumerable<Tick> _ticks;
    private readonly double            _scaleFactor;
    private readonly double            _tickLength;
    private readonly Pen               _linePen;

    public VerticalTickLinesBuilder(Rect bounds, ITicksSource ticks, TickSettings tickSettings)
    {
        _bounds = bounds;
        _ticks = ticks;
        // This is pixels per value unit. For example, a height of 200 over a range length of 50
        // gives 4, so a tick at 10 lies 40 above the bottom edge. A zero-length range makes the
        // factor infinite or NaN.
        _scaleFactor = bounds.Height / ticks.ValuesRange.Length;
        _tickLength = tickSettings.Length;
        _linePen = tickSettings.LineSettings.GetPen();
    }

    public override IEnumerator<LineRenderModel> GetEnumerator()
    {
        return new TickLinesEnumerator(_ticks, CalculateTickLine);
    }

    private LineRenderModel CalculateTickLine(Tick tick)
    {
        var point = _bounds.Bottom - tick.Value * _scaleFactor;

        return new LineRenderModel
        {
            Start = new Point(_bounds.Left, point),
            End = new Point(_bounds.Left - _tickLength, point),
            Pen = _linePen
        };
    }
}
