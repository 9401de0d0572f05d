using System;
using System.Collections.Generic;

namespace AGATHA_ResultViews.ResultsPlot
{
    /// <summary>
    /// Tick values at a uniform, rounded step (1, 2, 2.5 or 5 times a power of ten) inside a range,
    /// about the given number of steps apart: 0..1 with 4 gives 0, 0.25, 0.5, 0.75, 1.
    /// </summary>
    public class UniformTickValuesCalculator
    {
        public IEnumerable<double> Calculate(double min, double max, int count)
        {
            var ticks = new List<double>();
            if (double.IsNaN(min) || double.IsNaN(max) || double.IsInfinity(min) || double.IsInfinity(max) || count < 1 || max < min)
            {
                return ticks;
            }

            if (max - min <= 0)
            {
                ticks.Add(min);
                return ticks;
            }

            var step = NiceStep((max - min) / count);
            var first = Math.Ceiling(min / step) * step;
            for (var i = 0; ; i++)
            {
                var value = first + i * step;
                // a small tolerance keeps the last tick when the range ends on it
                if (value > max + step * 1e-9)
                {
                    break;
                }

                // rounding to the step's precision avoids values like 0.30000000000000004
                ticks.Add(Math.Round(value, Math.Max(0, Math.Min(15, 2 - (int)Math.Floor(Math.Log10(step))))));
            }

            return ticks;
        }

        private static double NiceStep(double rawStep)
        {
            var magnitude = Math.Pow(10, Math.Floor(Math.Log10(rawStep)));
            var fraction = rawStep / magnitude;
            double nice;
            if (fraction <= 1)
                nice = 1;
            else if (fraction <= 2)
                nice = 2;
            else if (fraction <= 2.5)
                nice = 2.5;
            else if (fraction <= 5)
                nice = 5;
            else
                nice = 10;
            return nice * magnitude;
        }
    }
}
