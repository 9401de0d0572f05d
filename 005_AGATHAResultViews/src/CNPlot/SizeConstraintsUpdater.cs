/*
 * Estimates a minimal plot size from axis and tick labels, treating each character as one font
 * size wide, and stores the result in a SizeConstraints. It adds a label-height band, the widest
 * tick label, the tick length plus label gap, and one font size per tick on the other axis. Each
 * total is then raised to at least the length of its axis title.
 */
using System;
using System.Linq;
using AGATHA_ResultViews.CNPlot.Model;

namespace AGATHA_ResultViews.CNPlot
{
    public class SizeConstraintsUpdater
    {
        private readonly SizeConstraints _constraints;

        public SizeConstraintsUpdater(SizeConstraints constraints)
        {
            _constraints = constraints;
        }

        public void UpdateSizeConstraints(ScaleModel scaleModel)
        {
            var fontSize = scaleModel.ScaleSettings.LabelSettings.FontSettings.FontSize;

            var hAxisLabelSize = scaleModel.HAxisLabel.Length * fontSize;
            var vAxisLabelSize = scaleModel.VAxisLabel.Length * fontSize;

            var hTicksNameLabelHeight = scaleModel.ScaleSettings.LabelSettings.FontSettings.FontSize;
            var vTicksNameLabelHeight = scaleModel.ScaleSettings.LabelSettings.FontSettings.FontSize;

            var hTicksIndentLength = scaleModel.HTicks.Count() * fontSize;
            var vTicksIndentLength = GetMaxLabelLength(scaleModel.VTicks, fontSize);

            var vTicksIndentHeight = scaleModel.VTicks.Count() * fontSize;
            var hTicksIndentHeight = GetMaxLabelLength(scaleModel.HTicks, fontSize);

            var ticksIndentHeight = scaleModel.ScaleSettings.TickSettings.Length + scaleModel.ScaleSettings.LabelSettings.DistanceFromAxis;

            // For example, with font 10, a longest vertical tick label of 4 characters, tick
            // length 5, label distance 3 and 6 horizontal ticks: 10 + 40 + 8 + 60 = 118. A
            // horizontal title of 8 characters (80) leaves 118.
            var minWidth = vTicksNameLabelHeight + vTicksIndentLength + ticksIndentHeight + hTicksIndentLength;
            minWidth = Math.Max(minWidth, hAxisLabelSize);

            var minHeight = hTicksNameLabelHeight + hTicksIndentHeight + ticksIndentHeight + vTicksIndentHeight;
            minHeight = Math.Max(minHeight, vAxisLabelSize);

            _constraints.SetMinimalSize(minWidth, minHeight);
        }

        private static double GetMaxLabelLength(ITicksSource ticks, double fontSize)
        {
            // An empty tick source gives 0, because Max throws on an empty sequence.
            return !ticks.Any() ? 0 : ticks.Max(t => t.Label.Length) * fontSize;
        }
    }
}
