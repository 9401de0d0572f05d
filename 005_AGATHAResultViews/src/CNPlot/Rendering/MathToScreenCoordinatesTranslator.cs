/*
 * Shifts X so it counts from the X range minimum, and flips Y so larger values sit higher. For
 * example, with Y from 10 to 50 (length 40), Y 50 becomes 0 and Y 10 becomes 40.
 */
using System.Collections.Generic;
using AGATHA_ResultViews.Graph;

namespace AGATHA_ResultViews.CNPlot.Rendering;

public class MathToScreenCoordinatesTranslator : TranslateEnumerator<GraphPoint>
{
    private readonly GraphRange _rangeX;
    private readonly GraphRange _rangeY;

    public MathToScreenCoordinatesTranslator(IEnumerator<GraphPoint> source, GraphRange rangeX, GraphRange rangeY) : base(source)
    {
        _rangeX = rangeX;
        _rangeY = rangeY;
    }

    protected override GraphPoint TranslateCurrent(GraphPoint current)
    {
        return new GraphPoint(current)
        {
            X = current.X - _rangeX.Min,
            Y = _rangeY.Length - current.Y + _rangeY.Min
        };
    }
}
