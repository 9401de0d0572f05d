/*
 * Draws a horizontal numeric axis. It places five evenly spaced ticks with value labels across
 * Range, then an optional bold caption centred along the bottom. Nothing is drawn when the
 * rendered size truncates to zero. An empty or zero-length range skips the ticks but still draws
 * the caption.
 */
using AGATHA_Library;
using System.Globalization;
using System.Windows;
using System.Windows.Media;

namespace AGATHA_ResultViews.Common
{
    public class HorizontalScaleControl : BaseScaleControl
    {
        protected override void OnRender(DrawingContext drawingContext)
        {
            var bitmapWidth = (int)this.RenderSize.Width;
            var bitmapHeight = (int)this.RenderSize.Height;
            var rangeX = this.Range;
            if (bitmapWidth <= 0 || bitmapHeight <= 0)
            {
                return;
            }

            if (!rangeX.IsEmpty && !rangeX.IsZeroLength)
            {                
                //Add Ticks and Labels along X axis
                var scaleX = bitmapWidth / rangeX.Length;
                // Four intervals give five ticks, at Min, Min+L/4 and so on up to Max. For
                // example, a range of 0..100 at a width of 400 gives a scale of 4, with labels 0,
                // 25, 50, 75 and 100 at x 0, 100, 200, 300 and 400.
                var dif = rangeX.Length / 4;
                var culture = CultureInfo.CurrentUICulture;
                for (var i = 0; i < 5; i++)
                {
                    // The label value is rounded before its position is computed, so each tick
                    // sits at the value its label shows.
                    var label = (rangeX.Min + dif * i).RoundDouble();
                    var xPosition = System.Math.Round((label - rangeX.Min) * scaleX);
                    drawingContext.DrawLine(TickPen, new Point(xPosition + HORIZONTAL_OFFSET, 0), new Point(xPosition + HORIZONTAL_OFFSET, TICK_COORDINATE));
                    var text = new FormattedText(label.RoundDoubleToString(),
                                                    culture,
                                                    FlowDirection.LeftToRight,
                                                    new Typeface(FontFamily, FontStyle, FontWeight, FontStretch),
                                                    TEXT_FONT_SIZE,
                                                    Brushes.Black,
                                                    null,
                                                    TextFormattingMode.Display);
                    // Each label is centred on xPosition by subtracting half its width, and it
                    // sits LABEL_HEIGHT below the end of the tick.
                    drawingContext.DrawText(text, new Point(xPosition - text.Width / 2, TICK_COORDINATE + LABEL_HEIGHT));
                }
            }

            if (!string.IsNullOrEmpty(Label))
            {
                var text = new FormattedText(Label,
                                                CultureInfo.CurrentUICulture,
                                                FlowDirection.LeftToRight,
                                                new Typeface(FontFamily, FontStyle, FontWeights.Bold, FontStretch),
                                                FontSize,
                                                Brushes.Black);
                // The caption is centred horizontally, with its bottom edge 3 pixels above the
                // control's bottom.
                drawingContext.DrawText(text, new Point(bitmapWidth / 2 - text.Width / 2, bitmapHeight - text.Height - 3));
            }
        }
    }
}
