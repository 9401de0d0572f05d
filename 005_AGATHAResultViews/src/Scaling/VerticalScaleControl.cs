/*
 * Draws a vertical axis scale with five ticks, spaced evenly from the range's maximum at the top
 * down to its minimum, and a value label beside each tick. An optional bold caption is drawn
 * rotated. Measuring sizes the control to the widest label plus a fixed margin and takes the full
 * available height when it is finite.
 */
using System;
using System.Windows;
using System.Windows.Media;
using DataAccess;
using AGATHA_Resources;
using AGATHA_ResultViews.Common;

namespace AGATHA_ResultViews.Scaling
{
    public class VerticalScaleControl : BaseScaleControl
    {
        protected override Size MeasureOverride(Size constraint)
        {
            var range = Range;
            // The range is split into four intervals, giving five ticks. For example, a range of 0
            // to 8 gives ticks at 8, 6, 4, 2 and 0.
            double tick = range.Length / 4;

            var culture = System.Globalization.CultureInfo.CurrentUICulture;

            // The longest label is picked by character count, not by rendered pixel width.
            string biggestString = String.Empty;
            for (int i = 0; i < 5; i++)
            {
                var s = Utils.RoundDoubleToString(range.Max - tick * i);
                if (s.Length > biggestString.Length)
                    biggestString = s;
            }

            double width;

            if (biggestString == String.Empty)
                width = 0;
            else
            {
                var formattedText = new FormattedText(biggestString, culture, FlowDirection.LeftToRight, new Typeface(this.FontFamily, this.FontStyle, this.FontWeight, this.FontStretch), 11, Brushes.Black, null, TextFormattingMode.Display, ResourcesUtils.GetPixelsPerDip(this));
                width = formattedText.Width;
            }

            // A fixed 27 pixels is added to the label width. An infinite height constraint is
            // reported as zero.
            return new Size(width + 27, double.IsInfinity(constraint.Height) ? 0 : constraint.Height);
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            var w = (int)RenderSize.Width;
            var h = (int)RenderSize.Height;
            var range = Range;

            if (w <= 0 || h <= 0)
                return;

            // Ticks are skipped on an empty or zero-length range, which avoids dividing by a zero
            // length; the caption is still drawn.
            if (!range.IsEmpty && !range.IsZeroLength)
            {
                var pixelPerYPoint = h / range.Length; // How many screen pixels for each length in graph coordinates
                var tick = range.Length / 4;

                var culture = System.Globalization.CultureInfo.CurrentUICulture;

                for (int i = 0; i < 5; i++)
                {
                    var axeValue = Utils.RoundDouble(range.Max - tick * i, Utils.PRECISION);
                    // The distance is measured from the top. With h = 200 and a range of 0 to 8,
                    // the tick at value 6 lands at (8 - 6) * 25 = 50.
                    var screenY = Math.Round((range.Max - axeValue) * pixelPerYPoint);
                    var shift = (i == 0 ? -0.5 : 0.5);
                    drawingContext.DrawLine(TickPen, new Point(w, screenY + shift), new Point(w + 5, screenY + shift)); // so that the lines will be on the same shift as actuall graph points
                    
                    var formattedText = new FormattedText(Utils.RoundDoubleToString(axeValue), culture, FlowDirection.LeftToRight, new Typeface(this.FontFamily, this.FontStyle, this.FontWeight, this.FontStretch), 11, Brushes.Black, null, TextFormattingMode.Display, ResourcesUtils.GetPixelsPerDip(this));
                    // The label is right-aligned 5 pixels left of the right edge and vertically
                    // centred on its tick.
                    drawingContext.DrawText(formattedText, new Point(w - formattedText.Width - 5, screenY - formattedText.Height / 2));
                }
            }

            if (!string.IsNullOrEmpty(Label))
            {
                var formattedText = new FormattedText(Label, System.Globalization.CultureInfo.CurrentUICulture, FlowDirection.LeftToRight, new Typeface(FontFamily, FontStyle, FontWeights.Bold, FontStretch), FontSize, Brushes.Black, ResourcesUtils.GetPixelsPerDip(this));

                // Rotating 270 degrees about the centre makes the caption read bottom to top; Pop
                // removes the transform afterwards.
                drawingContext.PushTransform(new RotateTransform(270, w / 2.0, h / 2.0));
                drawingContext.DrawText(formattedText, new Point(w / 2.0 - formattedText.Width / 2, h / 2.0 - w / 2.0 + 3));
                drawingContext.Pop();
            }
        }

    }
}
