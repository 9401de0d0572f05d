/*
 * Draws the Y axis of the box plot through delegates supplied by the caller, so it holds no
 * drawing context of its own. Render stores the range, scale and layout values in fields. Then,
 * for each tick value, it draws a right-aligned label in the gutter and, for inner ticks only, a
 * horizontal grid line across the plot. The private helpers read those fields, so they only work
 * during or after a Render call.
 */
using AGATHA_ResultViews.Graph;
using DataAccess;
using System;
using System.Windows;
using System.Windows.Media;

namespace AGATHA_ResultViews.BoxPlot
{
    public class TicksRenderer
    {
        private readonly Action<Point, Point> _drawLine;
        private readonly Func<string, FormattedText> _getFormattedText;
        private readonly Action<FormattedText, Point> _drawText;

        private GraphRange _valuesRange;
        private double _yScaleFactor;
        private double[] _tickIntervals;
        private double _half;
        private double _scaleYWidth;
        private double _graphWidth;

        public TicksRenderer(Action<Point, Point> drawLine, Func<string, FormattedText> getFormattedText, Action<FormattedText, Point> drawText)
        {
            _drawLine = drawLine;
            _getFormattedText = getFormattedText;
            _drawText = drawText;
        }

        public void Render(GraphRange valuesRange, double yScaleFactor, double[] tickIntervals, double half, double scaleYWidth, double graphWidth)
        {
            _valuesRange = valuesRange;
            _yScaleFactor = yScaleFactor;
            _tickIntervals = tickIntervals;
            _half = half;
            _scaleYWidth = scaleYWidth;
            _graphWidth = graphWidth;

            for (int tickIndex = 0; tickIndex < tickIntervals.Length; tickIndex++)
            {
                RenderTick(tickIndex, tickIntervals[tickIndex]);
            }
        }

        private void RenderTick(int tickIndex, double tickValue)
        {
            double yCoordinate = GetTickYCoordinate(tickValue);
            // The first and last ticks sit on the top and bottom of the plot frame, so only inner
            // ticks get a grid line; every tick gets a label.
            if (IsNotAtEdge(tickIndex))
            {
                DrawTick(yCoordinate);
            }

            DrawLabel(tickValue, yCoordinate);
        }

        /// <summary>
        /// Uses the same mapping as the box plot itself, so grid lines line up with the boxes;
        /// subclasses may override it.
        /// </summary>
        protected virtual double GetTickYCoordinate(double value)
        {
            return Math.Round(BoxPlotControl.GetY(value, _valuesRange, _yScaleFactor));
        }

        private bool IsNotAtEdge(int tickIndex)
        {
            return tickIndex != 0 && tickIndex != _tickIntervals.Length - 1;
        }

        private void DrawLabel(double tickValue, double yCoordinate)
        {
            FormattedText label = _getFormattedText(Utils.RoundDoubleToString(tickValue));
            // Right-aligns the label 3 px left of the gutter edge and centres it vertically on the
            // tick.
            Point origin = new Point(_scaleYWidth - label.Width - 3, yCoordinate - label.Height / 2);
            _drawText(label, origin);
        }

        private void DrawTick(double yCoordinate)
        {
            Point start = new Point(_scaleYWidth + _half, yCoordinate + _half);
            Point end = new Point(_scaleYWidth + _graphWidth, yCoordinate + _half);
            _drawLine(start, end);
        }
    }
}
