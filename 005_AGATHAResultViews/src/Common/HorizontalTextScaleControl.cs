/*
 * Draws a category axis from LabelList. Each label gets its own tick and is drawn rotated so it
 * reads bottom to top. A bold caption is added along the bottom. MeasureOverride asks for enough
 * height to fit the longest rotated label, and OnRender spaces the labels in equal slots across
 * the width.
 */
using AGATHA_Library;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace AGATHA_ResultViews.Common
{
    public class HorizontalTextScaleControl : BaseTextScaleControl
    {
        protected override Size MeasureOverride(Size constraint)
        {
            // With no labels the control takes whatever size is offered. Any infinite dimension is
            // reported as 0, because a measured size must be finite.
            if (LabelList == null || LabelList.Count == 0)
            {
                return new Size(double.IsInfinity(constraint.Width) ? 0 : constraint.Width,
                                double.IsInfinity(constraint.Height) ? 0 : constraint.Height);
            }

            var culture = CultureInfo.CurrentUICulture;
            var typeFace = new Typeface(FontFamily, FontStyle, FontWeight, FontStretch);

            // Labels are drawn rotated by 270 degrees, so the widest label's text width becomes
            // the vertical space needed. The fixed 27 is added to it.
            var maxHeight = LabelList.Select(label =>
            {
                var text = new FormattedText(label,
                                                culture,
                                                FlowDirection.LeftToRight,
                                                typeFace,
                                                TEXT_FONT_SIZE,
                                                Brushes.Black,
                                                null,
                                                TextFormattingMode.Display);
                return text.Width;
            }).Max();
            return new Size(double.IsInfinity(constraint.Width) ? 0 : constraint.Width,
                            maxHeight + 27);
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            if (LabelList == null || LabelList.Count == 0)
            {
                return;
            }

            var bitmapWidth = (int)this.RenderSize.Width;
            var bitmapHeight = (int)this.RenderSize.Height;
            // Using the range 0..Count+1 leaves one empty slot at each end. For example, 3 labels
            // across a width of 400 give a scale of 100, with ticks at 100, 200 and 300.
            var rangeX = new GraphRange(0, LabelList.Count + 1);
            if (bitmapWidth <= 0 || bitmapHeight <= 0)
            {
                return;
            }

            if (!rangeX.IsEmpty && !rangeX.IsZeroLength)
            {
                //Add Ticks and Labels along X axis
                var scaleX = bitmapWidth / rangeX.Length;
                for (var i = 0; i < LabelList.Count; i++)
                {
                    var culture = CultureInfo.CurrentUICulture;
                    var xPosition = System.Math.Round((i + 1) * scaleX);
                    drawingContext.DrawLine(TickPen,
                                            new Point(xPosition + HORIZONTAL_OFFSET, 0),
                                            new Point(xPosition + HORIZONTAL_OFFSET, TICK_COORDINATE));
                    var text = new FormattedText(LabelList[i],
                                                    culture,
                                                    FlowDirection.LeftToRight,
                                                    new Typeface(FontFamily, FontStyle, FontWeight, FontStretch),
                                                    TEXT_FONT_SIZE,
                                                    Brushes.Black,
                                                    null,
                                                    TextFormattingMode.Display);
                    // The rotation turns around the top of the tick. In the rotated frame, this
                    // drawing point makes the text read upward, centred horizontally on xPosition,
                    // with its end 10 pixels below the top edge.
                    drawingContext.PushTransform(new RotateTransform(270, xPosition, 0));
                    drawingContext.DrawText(text, new Point(xPosition - text.Width - 10, -text.Height / 2));
                    // Popping the transform stops the rotation from affecting the next label and
                    // the caption.
                    drawingContext.Pop();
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
                // The caption is placed the same way as on the numeric axis: centred, with its
                // bottom edge 3 pixels above the control's bottom.
                drawingContext.DrawText(text, new Point(bitmapWidth / 2 - text.Width / 2, bitmapHeight - text.Height - 3));
            }
        }
    }
}
