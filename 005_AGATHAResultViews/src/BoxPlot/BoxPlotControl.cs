/*
 * Draws a box plot in WPF by overriding OnRender. A left gutter holds the Y tick labels. Each
 * valid bucket gets an equal-width column with a box from the 25th to the 75th percentile, a
 * median line and whiskers to the minimum and maximum, and its name is rotated underneath. The
 * vertical scale comes from the inherited RangeY, while buckets and axis labels come from
 * dependency properties registered to affect rendering, so setting any of them redraws the
 * control. The gutter is drawn by TicksRenderer, and the final plot rectangle goes back to the
 * base class as ThresholdLineMargins.
 */
using AGATHA_ResultViews.Graph;
using AGATHA_ResultViews.Thresholds;
using DataAccess;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Media;

namespace AGATHA_ResultViews.BoxPlot
{
    public class BoxPlotControl : ThresholdSetterControl
    {
        /// <summary>
        /// Shared pens, created and frozen once in the static constructor so every instance can
        /// reuse them.
        /// </summary>
        private static readonly Pen _gridLinePen;
        private static readonly Pen _blackPen;
        private const double HALF = 0.5;
        private const int TickCount = 5;
        /// <summary>
        /// Vertical space reserved below the plot for the rotated bucket labels; it is set per
        /// instance because it depends on the control's font.
        /// </summary>
        private readonly double LabelHeight;
        private const double GroupColumnNameHeight = 20;

        public static readonly DependencyProperty RefreshFlagProperty;
        public static readonly DependencyProperty BucketsProperty;
        public static readonly DependencyProperty LabelYProperty;
        public static readonly DependencyProperty LabelXProperty;

        static BoxPlotControl()
        {
            // Every property is registered with AffectsRender, so assigning a new value, including
            // a changed RefreshFlag number, makes WPF call OnRender again.
            RefreshFlagProperty = DependencyProperty.Register("RefreshFlag", typeof(int), typeof(BoxPlotControl),
                new FrameworkPropertyMetadata(0, FrameworkPropertyMetadataOptions.AffectsRender));
            BucketsProperty = DependencyProperty.Register("Buckets", typeof(IEnumerable<BoxPlotBucket>), typeof(BoxPlotControl),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender));
            LabelYProperty = DependencyProperty.Register("LabelY", typeof(string), typeof(BoxPlotControl),
                new FrameworkPropertyMetadata(string.Empty, FrameworkPropertyMetadataOptions.AffectsRender));
            LabelXProperty = DependencyProperty.Register("LabelX", typeof(string), typeof(BoxPlotControl),
               new FrameworkPropertyMetadata(string.Empty, FrameworkPropertyMetadataOptions.AffectsRender));

            _gridLinePen = new Pen(Brushes.LightGray, 1);
            // Freezing makes the pens read-only, which lets the static instances be shared by all
            // controls.
            _gridLinePen.Freeze();

            _blackPen = new Pen(Brushes.Black, 1);
            _blackPen.Freeze();
        }

        public BoxPlotControl()
        {
            // Formats zero padded to 36 digits, so the reserved label height equals the width of
            // 36 zero characters in the current font; longer bucket names are trimmed with an
            // ellipsis in OnRender.
            LabelHeight = GetFormattedText(string.Format("{0:D36}", 0), System.Globalization.CultureInfo.CurrentUICulture).Width;
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            // Drawing is skipped entirely, leaving the control blank, when there is no valid view
            // model, the Y range is empty or of zero length, or no bucket is valid.
            BoxPlotVM vm = DataContext as BoxPlotVM;
            if (vm == null || !vm.IsGraphValid)
            {
                return;
            }

            if (RangeY.IsEmpty || RangeY.IsZeroLength)
            {
                return;
            }

            // Invalid buckets are dropped before layout, so the column count and the column
            // positions count only valid buckets.
            var buckets = Buckets?.Where(b => !b.Invalid).ToArray();
            if (buckets == null || buckets.Length == 0)
            {
                return;
            }

            var culture = System.Globalization.CultureInfo.CurrentUICulture;

            var ticks = GetTicks(RangeY, TickCount);
            // The gutter width is the widest tick label, measured with the same rounding the
            // labels are drawn with.
            double maxTickLength = ticks.Select(Utils.RoundDoubleToString).Max(tick => GetFormattedText(tick, culture).Width);
            if (!string.IsNullOrEmpty(LabelY))
            {
                // The extra 25 px of gutter makes room for the rotated Y axis label to the left of
                // the tick labels.
                maxTickLength += 25;
            }

            // Each bucket gets at least 50 px: with a 400 px control, a 50 px gutter and 10
            // buckets, max(350, 500) makes the plot 500 px wide, wider than the space available.
            double width = Math.Floor(Math.Max(RenderSize.Width - maxTickLength, buckets.Length * 50));
            // Leaves room below the plot for the rotated bucket labels and the row holding the X
            // label.
            double height = Math.Floor(RenderSize.Height - LabelHeight - GroupColumnNameHeight);

            if (maxTickLength <= 0 || width <= 0 || height <= 0)
            {
                return;
            }

            // Pixels per data unit; with RangeY from 0 to 10 and a 200 px plot, the factor is 20.
            double yScaleFactor = height / RangeY.Length;

            // Stops on a non-finite or non-positive factor, which would put every shape outside
            // the visible area.
            if (double.IsNaN(yScaleFactor) || double.IsInfinity(yScaleFactor) || yScaleFactor <= 0)
            {
                return;
            }

            TicksRenderer ticksRenderer = new TicksRenderer(
                    drawLine: (start, end) => { drawingContext.DrawLine(_gridLinePen, start, end); },
                    getFormattedText: text => GetFormattedText(text, culture),
                    drawText: drawingContext.DrawText);
            ticksRenderer.Render(RangeY, yScaleFactor, ticks, HALF, maxTickLength, width);

            //y axis
            if (!string.IsNullOrEmpty(LabelY))
            {
                FormattedText formattedYLabel = GetFormattedText(LabelY, culture, true);
                // Rotating by 270 degrees makes the label read upward, and the translation then
                // centres it along the plot height. The two pushes are popped in reverse order.
                drawingContext.PushTransform(new RotateTransform(270));
                drawingContext.PushTransform(new TranslateTransform(
                    Math.Round(-height / 2 - formattedYLabel.Width / 2),
                    Math.Round(-formattedYLabel.Height / 2) + 3));
                drawingContext.DrawText(formattedYLabel, new Point());
                drawingContext.Pop();
                drawingContext.Pop();
            }

            //size x axis
            double halfWiderWidth = width / buckets.Length;
            // Each bucket owns width / count pixels. The box is centred in that column and spans
            // half of it: a 500 px plot with 10 buckets gives 50 px columns, a centre at 25 px and
            // a box from about 12.5 to 37.5 px.
            double halfWidth = halfWiderWidth / 2;

            double boxWidth = (halfWiderWidth) * HALF;

            // Adding HALF to rounded coordinates here and below puts one-pixel lines on pixel
            // centres, so they render sharp instead of blurred across two pixels.
            Rect plotRange = new Rect(maxTickLength + HALF, HALF, width, height);
            // The margins give the position of the plot rectangle inside the control, so the base
            // class can line up its threshold line with the plotted values.
            ThresholdLineMargins = new Thickness(
                plotRange.Left,
                plotRange.Top,
                ActualWidth - plotRange.Width - plotRange.Left,
                ActualHeight - plotRange.Height - plotRange.Top);

            //draw boxplots
            for (int i = 0; i < buckets.Length; i++)
            {
                BoxPlotBucket bucket = buckets[i];
                // Screen Y grows downward, so larger values get smaller coordinates and the
                // maximum lands above the 75th percentile.
                double maxCoordinate = Math.Round(GetY(bucket.Max, RangeY, yScaleFactor));
                double percentile75Coordinate = Math.Round(GetY(bucket.Percentile_75, RangeY, yScaleFactor));
                double percentile50Coordinate = Math.Round(GetY(bucket.Percentile_50, RangeY, yScaleFactor));
                double percentile25Coordinate = Math.Round(GetY(bucket.Percentile_25, RangeY, yScaleFactor));
                double minCoordinate = Math.Round(GetY(bucket.Min, RangeY, yScaleFactor));
                double left = maxTickLength + i * halfWiderWidth;

                // Box, median, whiskers and divider are clipped to the plot rectangle. The clip is
                // popped before the label is drawn, so names below the plot stay visible.
                drawingContext.PushClip(new RectangleGeometry(plotRange));

                //box
                Point topLeft = new Point(Math.Round(left + halfWidth - boxWidth / 2) + HALF, percentile75Coordinate + HALF);
                Point bottomRight = new Point(Math.Round(left + halfWidth + boxWidth - boxWidth / 2) + HALF, percentile25Coordinate + HALF);
                // The box spans from the 75th percentile at the top to the 25th percentile at the
                // bottom.
                drawingContext.DrawRectangle(null, _blackPen, new Rect(topLeft, bottomRight));

                //median
                drawingContext.DrawLine(_blackPen, new Point(topLeft.X, percentile50Coordinate + HALF), new Point(bottomRight.X, percentile50Coordinate + HALF));

                //low high
                double lineX = Math.Round(left + halfWidth) + HALF;
                // Whiskers run along the column centre, from the box edges out to the bucket
                // maximum and minimum.
                drawingContext.DrawLine(_blackPen, new Point(lineX, maxCoordinate + HALF), new Point(lineX, percentile75Coordinate + HALF));
                drawingContext.DrawLine(_blackPen, new Point(lineX, percentile25Coordinate + HALF), new Point(lineX, minCoordinate + HALF));

                //line that divide buckets (exept last one)
                if (i != buckets.Length - 1)
                {
                    // Dividers are drawn only between columns, because the frame drawn at the end
                    // covers the right edge of the last column.
                    drawingContext.DrawLine(_gridLinePen, new Point(Math.Round(left + halfWiderWidth) + HALF, HALF), new Point(Math.Round(left + halfWiderWidth) + HALF, height));
                }

                drawingContext.Pop();

                //label
                FormattedText formattedLabel = GetFormattedText(bucket.Name, culture);
                // Capping the label width at LabelHeight keeps rotated names inside the space
                // reserved below the plot.
                formattedLabel.MaxTextWidth = LabelHeight;
                formattedLabel.Trimming = TextTrimming.CharacterEllipsis;
                // After the -90 degree rotation the text reads upward; the translation makes it
                // end 5 px below the plot's bottom edge and centres it on the bucket's column.
                drawingContext.PushTransform(new RotateTransform(-90));
                double labelX = Math.Round(maxTickLength + i * halfWiderWidth + halfWidth) + HALF;
                drawingContext.PushTransform(new TranslateTransform(Math.Round(-height - formattedLabel.Width - 5),
                    Math.Round(labelX - formattedLabel.Height / 2)));
                drawingContext.DrawText(formattedLabel, new Point());
                drawingContext.Pop();
                drawingContext.Pop();
            }

            //group column name
            if (!string.IsNullOrEmpty(LabelX))
            {
                // The X label is drawn bold, centred under the plot and below the bucket names.
                FormattedText formattedGroupColumnNameLabel = GetFormattedText(LabelX, culture, true);
                drawingContext.DrawText(formattedGroupColumnNameLabel,
                    new Point(maxTickLength + width / 2 - formattedGroupColumnNameLabel.Width / 2,
                    height + LabelHeight + GroupColumnNameHeight - formattedGroupColumnNameLabel.Height / 2));
            }

            // The frame is drawn last, so it lies over the clipped box edges.
            drawingContext.DrawRectangle(null, _blackPen, plotRange);
        }

        #region Text
        /// <summary>
        /// Builds single-line black text in the control's font, optionally bold, using the
        /// control's pixels per dip so that measured sizes match drawn text.
        /// </summary>
        private FormattedText GetFormattedText(string text, System.Globalization.CultureInfo culture, bool bold = false)
        {
            return new FormattedText(
                text,
                culture,
                FlowDirection.LeftToRight,
                new Typeface(FontFamily, FontStyle, bold ? FontWeights.Bold : FontWeight, FontStretch), FontSize, Brushes.Black,
                null, TextFormattingMode.Display, AGATHA_Resources.ResourcesUtils.GetPixelsPerDip(this))
            { MaxLineCount = 1 };
        }
        #endregion

        #region Helpers
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal static double GetY(double value, GraphRange rangeY, double yScale)
        {
            return (rangeY.Max - value) * yScale;
        }

        /// <summary>
        /// Returns ticksCount values from Max down to Min. The two ends are taken exactly, and the
        /// inner values are evenly spaced and rounded: [0, 100] with 5 ticks gives an interval of
        /// 25 and the values 100, 75, 50, 25, 0.
        /// </summary>
        private static double[] GetTicks(GraphRange range, int ticksCount)
        {
            double[] numbers = new double[ticksCount];
            numbers[0] = range.Max;
            var tickInterval = range.Length / (ticksCount - 1);
            for (int i = 1; i < ticksCount - 1; i++)
            {
                numbers[i] = Utils.RoundDouble(range.Max - i * tickInterval, Utils.PRECISION);
            }
            numbers[ticksCount - 1] = range.Min;
            return numbers;
        }

        #endregion
        /// <summary>
        /// Drawing does not read this value; because the property affects rendering, changing it
        /// only forces a redraw.
        /// </summary>
        public int RefreshFlag
        {
            get { return (int)GetValue(RefreshFlagProperty); }
            set { SetValue(RefreshFlagProperty, value); }
        }

        public IEnumerable<BoxPlotBucket> Buckets
        {
            get { return (IEnumerable<BoxPlotBucket>)GetValue(BucketsProperty); }
            set { SetValue(BucketsProperty, value); }
        }

        public string LabelY
        {
            get { return (string)GetValue(LabelYProperty); }
            set { SetValue(LabelYProperty, value); }
        }

        public string LabelX
        {
            get { return (string)GetValue(LabelXProperty); }
            set { SetValue(LabelXProperty, value); }
        }
    }
}
