/*
 * Paints the whole-genome view's background layers from the tab view model in its DataContext. The
 * layers are optional per-chromosome background bands, highlighted regions, light gray separators
 * at chromosome starts, and finally the mouse-over region on top. Location sets which stretch of
 * the whole-genome axis fills the control width, and scaleX converts genome units to pixels. The
 * two static helpers do the geometry: GetVisibleChromosomes turns chromosomes into clipped
 * full-height rectangles and is also used by WGVAllChromosomesControl, while DrawLocationRect
 * clips and draws one genomic range. RefreshFlag carries no data here; changing its value only
 * forces a re-render.
 */
namespace AGATHA_ResultViews.WholeGenomeView
{
    using System;
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;
    using AGATHA_Resources;
    using AGATHA_ResultViews.Table.WholeGenomeView;
    using AGATHA_ResultViews.WholeGenomeView.Lib;
    using DataAccess;

    public class WGVBackgroundControl : Control
    {
        public readonly Pen            HighlightedRegionPen;
        public readonly Pen            LightGrayPen;
        public readonly Brush          MouseOverRectBrush = Colors.OrangeRed.GetAlphaColor(0.3).ToBrush();
        public readonly Pen            MouveOverRectPen   = Colors.OrangeRed.GetAlphaColor(0.7).ToBrush().ToPen(1.0);
        public readonly Brush          HighlightedRegionBrush = Colors
                                                                     .Yellow.GetAlphaBlendedColor(0.4)
                                                                     .ToBrush();

        /// <summary>
        /// Range of the whole-genome axis mapped onto the control width; chromosome WGVLocation
        /// values are compared against it.
        /// </summary>
        public static readonly DependencyProperty LocationProperty = DependencyProperty.Register("Location",
                                                                                                 typeof(GenomicLocation),
                                                                                                 typeof(WGVBackgroundControl),
                                                                                                 new FrameworkPropertyMetadata(default(GenomicLocation),
                                                                                                                               FrameworkPropertyMetadataOptions
                                                                                                                                   .AffectsRender));

        /// <summary>
        /// When false, the alternating chromosome bands are omitted, but highlights, separators and
        /// the mouse-over rectangle are still drawn.
        /// </summary>
        private static readonly DependencyProperty ShowChromosomesBackgroundColorProperty = DependencyProperty.Register("ShowChromosomesBackgroundColor",
                                                                                                               typeof(bool),
                                                                                                               typeof(WGVBackgroundControl),
                                                                                                               new FrameworkPropertyMetadata(true,
                                                                                                                                             FrameworkPropertyMetadataOptions
                                                                                                                                                 .AffectsRender));

        /// <summary>
        /// Defaults to -1. Setting any new value re-renders the control because of AffectsRender.
        /// </summary>
        private static readonly DependencyProperty RefreshFlagProperty = DependencyProperty.Register("RefreshFlag",
                                                                                                     typeof(int),
                                                                                                     typeof(WGVBackgroundControl),
                                                                                                     new FrameworkPropertyMetadata(-1,
                                                                                                                                   FrameworkPropertyMetadataOptions
                                                                                                                                       .AffectsRender));

        public WGVBackgroundControl()
        {
            // Frozen so the pen is unmodifiable and can be reused across renders.
            LightGrayPen = new Pen(Brushes.LightGray, 1.0);
            LightGrayPen.Freeze();
        }

        public GenomicLocation
                      Location
        {
            get => (GenomicLocation)          GetValue(LocationProperty);
            set => SetValue(LocationProperty, value);
        }

        public bool
                    ShowChromosomesBackgroundColor
        {
            get => (bool)          GetValue(ShowChromosomesBackgroundColorProperty);
            set => SetValue(ShowChromosomesBackgroundColorProperty, value);
        }

        public int
                   RefreshFlag
        {
            get => (int)          GetValue(RefreshFlagProperty);
            set => SetValue(RefreshFlagProperty, value);
        }

        /// <summary>
        /// Layers are drawn back to front: bands, highlighted regions, separators, then the
        /// mouse-over rectangle, which therefore stays visible above everything else.
        /// </summary>
        protected override void OnRender(DrawingContext drawingContext)
        {
            var width  = (int) ActualWidth;
            var height = (int) ActualHeight;

            var wgvTab = DataContext as IWholeGenomeViewTabVM;

            // Without a tab view model or with a zero size there is nothing to draw.
            if (wgvTab == null ||
                width <= 0     ||
                height <= 0)
            {
                return;
            }

            var location = Location;
            // A non-positive scale would collapse or reverse every rectangle, so rendering stops.
            var scaleX   = location.GetScaleX(width);

            if (scaleX <= 0)
            {
                return;
            }

            // Computed once and reused for both the bands and the separators.
            var chromosomeLocation = GetVisibleChromosomes(wgvTab.Chromosomes, location, width, height, scaleX);

            if (ShowChromosomesBackgroundColor)
            {
                foreach (var chr in chromosomeLocation)
                {
                    // Uses each chromosome's own Background colour; WGVChromosomeCollection
                    // alternates two colours by index.
                    drawingContext.DrawRectangle(chr.Item2.Background, null, chr.Item1);
                }
            }

            // Highlighted regions are drawn over the bands but under the separators.
            foreach (var rect in wgvTab.HighlightedRegion.HighlightedLocations)
            {
                DrawLocationRect(drawingContext, location, rect, scaleX, HighlightedRegionBrush, HighlightedRegionPen, width, height);
            }

            foreach (var chr in chromosomeLocation)
            {
                var chrRect = chr.Item1;

                // Rounding and then adding 0.5 places the 1-pixel line on a pixel centre so it
                // renders crisp.
                var dX = System.Math.Round(chrRect.Left) + 0.5;

                // A chromosome that starts before the visible range is clipped to x 0, so no
                // separator is drawn at the control's left border.
                if (chr.Item2.WGVLocation.Start >= location.Start)
                {
                    drawingContext.DrawLine(LightGrayPen, new Point(dX, 0.5), new Point(dX, height + 0.5));
                }
            }

            // Drawn last so the mouse-over region sits above the highlights and separators.
            DrawLocationRect(drawingContext, location, wgvTab.HighlightedRegion.MouseOverLocation, scaleX, MouseOverRectBrush, MouveOverRectPen, width, height);

            // Base class does nothing, but this is suggested by documentation
            base.OnRender(drawingContext);
        }

        /// <summary>
        /// Draws one genomic range as a full-height rectangle in control coordinates. Ranges with a
        /// non-positive Length, or lying wholly outside currentLocation, draw nothing; partly
        /// visible ones are clipped to it first. For example, with currentLocation starting at
        /// 1,000,000, a scaleX of 0.001 and a range of 1,200,000 to 1,500,000, x runs from 200 to
        /// 500, or from 200.5 to 500.5 when a pen is given.
        /// </summary>
        public static void DrawLocationRect(DrawingContext drawingContext,
                                            GenomicLocation currentLocation,
                                            GenomicLocation drawingLocation,
                                            double          scaleX,
                                            Brush           background,
                                            Pen             pen,
                                            int             width,
                                            int             height
                                           )
        {
            if (drawingLocation.Length <= 0)
            {
                return;
            }

            var start = drawingLocation.Start;
            var stop  = drawingLocation.Stop;

            // Both comparisons are strict, so a range that only touches an edge still counts as
            // visible.
            if (start > currentLocation.Stop || stop < currentLocation.Start)
            {
                return;
            }

            if (start < currentLocation.Start)
            {
                start = currentLocation.Start;
            }

            if (stop > currentLocation.Stop)
            {
                stop = currentLocation.Stop;
            }

            double x1 = DataAccess.Utils.FastRound((start - currentLocation.Start) * scaleX);
            double x2 = DataAccess.Utils.FastRound((stop - currentLocation.Start) * scaleX);

            var y1 = 0.0;

            double y2 = height;

            // With a pen, the right edge is held at width - 1 so the border's right side is not
            // cut off. All edges then move half a pixel so the 1-pixel border lands on pixel
            // centres; without a pen the fill keeps whole-pixel edges.
            if (pen != null)
            {
                if (x2 > width - 1)
                {
                    x2 = width - 1;
                }

                x1 += 0.5;
                x2 += 0.5;

                y1 += 0.5;
                y2 -= 0.5;
            }

            drawingContext.DrawRectangle(background, pen, new Rect(new Point(x1, y1), new Point(x2, y2)));
        }

        /// <summary>
        /// Returns one full-height rectangle per chromosome whose WGVLocation overlaps location, in
        /// AllChromosomes order, so the list runs left to right when WGV locations increase. Each
        /// range is clipped to location, scaled from location.Start, rounded, and held within 0 to
        /// width. Invalid input, including an empty or reversed location, yields an empty list
        /// rather than null.
        /// </summary>
        public static IReadOnlyCollection<Tuple<Rect, WGVChromosomeVM>> GetVisibleChromosomes(IWGVChromosomeCollection chromosomes,
                                                                           GenomicLocation           location,
                                                                           int                       width,
                                                                           int                       height,
                                                                           double                    scaleX
                                                                          )
        {
            if (width          <= 0                ||
                height         <= 0                ||
                chromosomes    == null             ||
                chromosomes.AllChromosomes.Length == 0 ||
                location.Start >= location.Stop)
            {
                return new List<Tuple<Rect, WGVChromosomeVM>>(0);
            }

            // The capacity covers the case where every chromosome is visible.
            var points = new List<Tuple<Rect, WGVChromosomeVM>>(chromosomes.AllChromosomes.Length);

            for (var i = 0; i < chromosomes.AllChromosomes.Length; i ++)
            {
                var c   = chromosomes.AllChromosomes[i];
                var loc = c.WGVLocation;

                // Chromosomes outside the view get no rectangle at all, so list indices do not
                // match chromosome indices.
                if (!location.Overlaps(loc))
                {
                    continue;
                }

                var start = loc.Start;
                var stop  = loc.Stop;

                if (start < location.Start)
                {
                    start = location.Start;
                }

                if (stop > location.Stop)
                {
                    stop = location.Stop;
                }

                var x1 = DataAccess.Utils.FastRound((start - location.Start) * scaleX);
                var x2 = DataAccess.Utils.FastRound((stop  - location.Start) * scaleX);

                // Holds both edges within the control, whatever value scaleX produced.
                if (x1 < 0)
                {
                    x1 = 0;
                }
                else if (x1 > width)
                {
                    x1 = width;
                }

                if (x2 < 0)
                {
                    x2 = 0;
                }
                else if (x2 > width)
                {
                    x2 = width;
                }


                // Pairs the rectangle with the chromosome view model instance itself, so callers
                // can compare cells by reference.
                points.Add(new Tuple<Rect, WGVChromosomeVM>(new Rect(new Point(x1, 0), new Point(x2, height)), c));
            }

            return points;
        }
    }
}
