/*
 * Turns a sequence of ticks into line render models by passing each tick to a function the caller
 * supplies, so the tick geometry stays in the builder that creates this enumerator.
 */
using System;
using System.Collections.Generic;
using AGATHA_ResultViews.CNPlot.Model;

namespace AGATHA_ResultViews.CNPlot.Rendering;

/// <summary>
/// Turns each tick into its tick line.
/// </summary>
internal class TickLinesEnumerator : ConvertEnumerator<Tick, LineRenderModel>
{
    private readonly Func<Tick, LineRenderModel> _calculateTickLine;

    public TickLinesEnumerator(IEnumerable<Tick> ticks, Func<Tick, LineRenderModel> calculateTickLine) : base(ticks.GetEnumerator())
    {
        _calculateTickLine = calculateTickLine;
    }

    protected override LineRenderModel Convert(Tick current)
    {
        return _calculateTickLine(current);
    }
}
