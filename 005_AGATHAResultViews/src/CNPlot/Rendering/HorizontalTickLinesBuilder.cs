/*
 * Turns the ticks of a horizontal scale into short vertical segments standing on the top edge of
 * the bounds. Tick values are scaled linearly across the bounds width. The lines are produced
 * afresh each time the sequence is enumerated.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using AGATHA_ResultViews.CNPlot.Model;
using AGATHA_ResultViews.CNPlot.Settings;
using AGATHA_ResultViews.Common;

namespace AGATHA_ResultViews.CNPlot.Rendering;

public class HorizontalTickLinesBuilder : Enumerable<LineRenderModel>
{
    private readonly Rect                     _bounds;
    private readonly IEnumerable<Tick>        _ticks;
    private readonly double                   _scaleFactor;
    private readonly double                   _tickLength;
    private readonly Pen                      _linePen;

    public HorizontalTickLinesBuilder(Rect bounds, ITicksSource ticks, TickSettings tickSettings)
    {
        _bounds = bounds;
        _ticks = ticks;
        // This is pixels per value unit. For example, bounds 400 wide over a range of length 8
        // gives 50.
        _scaleFactor = bounds.Width / ticks.ValuesRange.Length;
        _tickLength = tickSettings.Length;
        _linePen = tickSettings.LineSettings.GetPen();
    }
        
    public override IEnumerator<LineRenderModel> GetEnumerator()
    {
        return new TickLinesEnumerator(_ticks, CalculateTickLine);
    }

    private LineRenderModel CalculateTickLine(Tick tick)
    {
        // Tick value 3 with factor 50 and Left 20 lands at X 170. The line then rises by the tick
        // length from Top.
        var point = tick.Value * _scaleFactor + _bounds.Left;

        return new LineRenderModel
        {
            Start = new Point(point, _bounds.Top),
            End = new Point(point, _bounds.Top - _tickLength),
            Pen = _linePen
        };
    }
}
