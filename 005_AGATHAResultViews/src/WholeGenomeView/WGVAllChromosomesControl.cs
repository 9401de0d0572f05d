/*
 * Draws a horizontal strip of chromosome cells for the whole-genome view, lets the user hover and
 * click them, and reports clicks as a routed event. On each render it asks
 * WGVBackgroundControl.GetVisibleChromosomes for one rectangle per chromosome overlapping
 * FullLocation. It then prepends a synthetic "All" cell that spans from just left of the canvas to
 * the first chromosome's left edge. That rectangle list is kept in a field and reused by the mouse
 * handlers for hit-testing, so hovering and clicking only find cells after at least one render.
 * Hover writes SelectedChromosome, which affects render, so each change redraws the highlight and
 * label; CurrentLocation is overlaid in orange whenever it differs from FullLocation.
 */
namespace AGATHA_ResultViews.WholeGenomeView
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media;
    using AGATHA_Resources;
    using AGATHA_ResultViews.Graph;
    using AGATHA_ResultViews.Table.WholeGenomeView;
    using AGATHA_ResultViews.WholeGenomeView.Lib;

    public class WGVAllChromosomesControl : Control
    {
        /// <summary>
        /// Shortname of the synthetic whole-genome cell, also used to recognise that cell across
        /// renders because a new instance is built each time.
        /// </summary>
        private const string ALL_CHR_NAME = "All";

        /// <summary>
        /// Direct routing means only handlers attached to this control receive the event; the
        /// clicked WGVChromosomeVM travels as the event's source argument.
        /// </summary>
        public static readonly RoutedEvent ChromosomeMouseClickedEvent = EventManager.RegisterRoutedEvent("ChromosomeMouseClicked",
                                                                                                           RoutingStrategy.Direct,
                                                                                                           typeof(RoutedEventHandler),
                                                                                                           typeof(WGVAllChromosomesControl));

        /// <summary>
        /// Sub-range drawn as an orange overlay, measured in the same coordinate space as
        /// FullLocation; any change re-renders the control.
        /// </summary>
        public static readonly DependencyProperty CurrentLocationProperty = DependencyProperty.Register("CurrentLocation",
                                                                                                        typeof(GenomicLocation),
                                                                                                        typeof(WGVAllChromosomesControl),
                                                                                                        new FrameworkPropertyMetadata(default(GenomicLocation),
                                                                                                                                      FrameworkPropertyMetadataOptions.AffectsRender));

        /// <summary>
        /// Whole span that the strip maps onto its width; every pixel position in the overlay is
        /// derived from it.
        /// </summary>
        public static readonly DependencyProperty FullLocationProperty = DependencyProperty.Register("FullLocation",
                                                                                                            typeof(GenomicLocation),
                                                                                                            typeof(WGVAllChromosomesControl),
                                                                                                            new FrameworkPropertyMetadata(default(GenomicLocation),
                                                                                                                                  FrameworkPropertyMetadataOptions.AffectsRender));

        /// <summary>
        /// Chromosome currently under the mouse pointer, or null. It is registered under the name
        /// SelectedChromosome and set only by the mouse handlers; because it affects render, every
        /// change redraws the highlight.
        /// </summary>
        private static readonly DependencyProperty SelectedChromosomeIndexProperty = DependencyProperty.Register("SelectedChromosome",
                                                                                                                    typeof(WGVChromosomeVM),
                                                                                                                    typeof(WGVAllChromosomesControl),
                                                                                                                    new FrameworkPropertyMetadata(null,
                                                                                                                                  FrameworkPropertyMetadataOptions.AffectsRender));

        private readonly Pen _blackPen;
        private readonly Color _currentRegionColor = Colors.DarkOrange;
        /// <summary>
        /// Synthetic "All" cell rebuilt on every render, so a reference kept from an earlier render
        /// never equals it.
        /// </summary>
        private WGVChromosomeVM _allChromosomeVM;
        /// <summary>
        /// Cell rectangles from the last render, with index 0 being the "All" cell. Hit-testing
        /// reads this list, so before the first render it is empty and nothing can be hovered or
        /// clicked.
        /// </summary>
        private List<Tuple<Rect, WGVChromosomeVM>> _chromosomesRect = new List<Tuple<Rect, WGVChromosomeVM>>(0);

        public WGVAllChromosomesControl()
        {
            // Frozen so the pen is unmodifiable and can be reused across renders without change
            // tracking.
            _blackPen = new Pen(new SolidColorBrush(Colors.Black), 1.0);
            _blackPen.Freeze();
        }

        public event RoutedEventHandler ChromosomeMouseClicked
        {
            add => AddHandler(ChromosomeMouseClickedEvent, value);
            remove => RemoveHandler(ChromosomeMouseClickedEvent, value);
        }

        public GenomicLocation
                      CurrentLocation
        {
            get => (GenomicLocation)          GetValue(CurrentLocationProperty);
            set => SetValue(CurrentLocationProperty, value);
        }

        public GenomicLocation
                      FullLocation
        {
            get => (GenomicLocation)          GetValue(FullLocationProperty);
            set => SetValue(FullLocationProperty, value);
        }

        public WGVChromosomeVM
                      SelectedChromosome
        {
            get => (WGVChromosomeVM)          GetValue(SelectedChromosomeIndexProperty);
            set => SetValue(SelectedChromosomeIndexProperty, value);
        }

        /// <summary>
        /// Draws in back-to-front order: cell highlights and separators, then the current-region
        /// overlay, then labels, so the labels stay on top.
        /// </summary>
        protected override void OnRender(DrawingContext drawingContext)
        {
            var width  = (int) ActualWidth;
            var height = (int) ActualHeight;

            var wgvTab    = DataContext           as IWholeGenomeViewTabVM;
            var fullLoc   = FullLocation;
            var currenLoc = CurrentLocation;

            // Nothing is drawn without a whole-genome tab as DataContext, a positive size,
            // non-empty full and current ranges, and at least one chromosome. The first and last
            // elements of AllChromosomes are read below.
            if (wgvTab == null ||
                width <= 0     ||
                height <= 0    ||
                currenLoc.Stop <= currenLoc.Start ||
                fullLoc.Stop   <= fullLoc.Start ||
                wgvTab.Chromosomes.AllChromosomes.Length == 0)
            {
                return;
            }

            // Pixels per genome unit for the full range; a non-positive scale would collapse every
            // rectangle, so rendering stops.
            var scaleX = fullLoc.GetWGVScaleX(width);

            if (scaleX <= 0)
            {
                return;
            }

            // Replaced on every render so that hit-testing always uses the layout that was just
            // drawn.
            _chromosomesRect = WGVBackgroundControl.GetVisibleChromosomes(wgvTab.Chromosomes, fullLoc, width, height, scaleX)
                                                   .ToList();

            // The "All" cell gets key 0, index -1 and the tab's full location. Its padded and
            // actual spans run from the first chromosome's start to the last chromosome's stop.
            _allChromosomeVM = new WGVChromosomeVM(ALL_CHR_NAME,
                                                   0,
                                                   -1,
                                                   wgvTab.FullLocation,
                                                   new GenomicLocation(wgvTab.Chromosomes.AllChromosomes[0]                                      .PaddedChrLocation.Start,
                                                                       wgvTab.Chromosomes.AllChromosomes[wgvTab.Chromosomes.AllChromosomes.Length - 1].PaddedChrLocation.Stop),
                                                   new GenomicLocation(wgvTab.Chromosomes.AllChromosomes[0]                                      .ActualChrLocation.Start,
                                                                       wgvTab.Chromosomes.AllChromosomes[wgvTab.Chromosomes.AllChromosomes.Length - 1].ActualChrLocation.Stop),
                                                   default(Color));

            // The "All" cell fills the space left of the first visible chromosome, starting at -1
            // so its left separator lands at x -0.5, half outside the canvas. If the first
            // chromosome starts at x 0, the cell is one pixel wide.
            var chrAllRect = new Rect(new Point(-1, _chromosomesRect[0].Item1.Y),
                                      new Point(_chromosomesRect[0].Item1.X,
                                                _chromosomesRect[0].Item1.Bottom));

            // Inserting at index 0 keeps the list in left-to-right order, and
            // FindSelectedChromosome returns the first match, so the shared edge with the first
            // chromosome belongs to the "All" cell.
            _chromosomesRect.Insert(0, new Tuple<Rect, WGVChromosomeVM>(chrAllRect, _allChromosomeVM));

            var selChr = SelectedChromosome;

            for (var idx = 0; idx < _chromosomesRect.Count; idx ++)
            {
                var rect          = _chromosomesRect[idx].Item1;
                var wgvChromosome = _chromosomesRect[idx].Item2;
                var isSelected = false;

                if (selChr != null)
                {
                    // A reference match covers real chromosomes, whose instances come from the
                    // collection's array and persist between renders.
                    if (ReferenceEquals(selChr, wgvChromosome))
                    {
                        isSelected = true;
                    }
                    else if (selChr != null && selChr.Shortname == ALL_CHR_NAME && wgvChromosome.Shortname == ALL_CHR_NAME)
                    {
                        isSelected = true;
                    }
                }

                // A transparent fill still counts for WPF hit-testing, so mouse events reach the
                // control over every cell and not only where lines are drawn.
                drawingContext.DrawRectangle(isSelected ? GraphConstants.WGV_ChromosomeSelectionBrush : Brushes.Transparent, null, rect);

                // Only the first cell draws its left separator; every other left edge is already
                // the previous cell's right edge.
                if (idx == 0)
                {
                    drawingContext.DrawLine   (_blackPen, new Point(rect.Left + 0.5,  -0.5), new Point(rect.Left + 0.5, height + 0.5));
                }

                // The 0.5 offset centres the 1-pixel pen on a pixel column so the line renders
                // crisp. The line overshoots both ends by half a pixel.
                drawingContext.DrawLine   (_blackPen, new Point(rect.Right + 0.5, -0.5), new Point(rect.Right + 0.5, height + 0.5));
            }

            // The overlay is skipped when the current range equals the whole range, since it would
            // cover the entire strip.
            if (currenLoc != fullLoc)
            {
                // Maps a genome position to pixels relative to the full range. For example, with a
                // full Length of 1000 and a width of 500, a current start 199 past the full start
                // gives (199 + 1) / 1000 * 500 = 100.
                var xStart = (currenLoc.Start - fullLoc.Start + 1.0) / fullLoc.Length * width;

                // Rounding before the 0.5 offset below keeps the overlay border on pixel centres.
                xStart = System.Math.Round(xStart);

                var xStop = (currenLoc.Stop - fullLoc.Start + 1.0) / fullLoc.Length * width;

                xStop = System.Math.Round(xStop);

                // Fill and border use the same orange with different GetAlphaColor arguments. The
                // rectangle is inset half a pixel vertically so its 1-pixel border stays inside
                // the control.
                drawingContext.DrawRectangle(_currentRegionColor.GetAlphaColor(0.4).ToBrush(),
                                             _currentRegionColor
                                                 .GetAlphaColor(0.8).ToBrush().ToPen(1.0),
                                             new Rect(new Point(xStart + 0.5, 0.5),
                                                      new Point(xStop  + 0.5, height - 0.5))
                                            );
            }

            // Labels are drawn last so they sit above the highlights and the overlay; the same
            // rectangle list, including the "All" cell, is passed in.
            DrawLabels(drawingContext, _chromosomesRect, fullLoc, width, height, selChr);

            // Base class does nothing, but this is suggested by documentation
            base.OnRender(drawingContext);
        }

        /// <summary>
        /// Tries font sizes 11 down to 7 and returns the first whose text width fits the cell with
        /// one pixel to spare on each side. For a 20-pixel cell, the text must be at most 18 pixels
        /// wide. Returns null when even size 7 is too wide, and the caller then skips that label.
        /// </summary>
        private FormattedText GetFormattedText(string     text,
                                               CultureInfo culture,
                                               Brush      brush,
                                               double     availableWidth,
                                               bool       isBold
        )
        {
            for (var idx = 0; idx < 5; idx ++)
            {
                var ft = GetFormattedText(text, culture, 11 - idx, brush, isBold);

                if (ft.Width <= availableWidth - 2)
                {
                    return ft;
                }
            }

            return null;
        }

        /// <summary>
        /// Builds single-line, untrimmed text in the shared regular or bold typeface, scaled by the
        /// control's pixels-per-DIP so that measured widths match the screen.
        /// </summary>
        private FormattedText GetFormattedText(string text, CultureInfo culture, int fontSize, Brush brush, bool isBold)
        {
            return new FormattedText(text,
                                     culture,
                                     FlowDirection.LeftToRight,
                                     isBold ? ResourcesUtils.DefaultTypefaceBold : ResourcesUtils.DefaultTypeface,
                                     fontSize,
                                     brush,
                                     null,
                                     this.GetPixelsPerDip()
                                    )
            {
                Trimming = TextTrimming.None, MaxLineCount = 1
            };
        }

        /// <summary>
        /// Centres each label in its cell, horizontally on a rounded x and vertically on half the
        /// control height. The hovered cell, matched by reference, is drawn in bold, and cells too
        /// narrow for any tried font size get no label.
        /// </summary>
        private void DrawLabels(DrawingContext                                      drawingContext,
                                List<Tuple<Rect, WGVChromosomeVM>>                  chromosomeLocation,
                                GenomicLocation                                     location,
                                int                                                 width,
                                int                                                 height,
                                WGVChromosomeVM                                     selectedChr
        )
        {
            var cultureInfo = CultureInfo.CurrentUICulture;

            for (var idx = 0; idx < chromosomeLocation.Count; idx ++)
            {
                var rect = chromosomeLocation[idx].Item1;

                var text = this.GetFormattedText(chromosomeLocation[idx].Item2.Shortname, cultureInfo, Brushes.Black, rect.Width, ReferenceEquals(chromosomeLocation[idx].Item2, selectedChr));

                if (text == null)
                {
                    continue;
                }

                drawingContext.DrawText(text, new Point(System.Math.Round(rect.X + rect.Width / 2 - text.Width / 2), height / 2.0 - text.Height / 2));
            }
        }

        /// <summary>
        /// Returns the first cell whose rectangle contains the pointer, edges included, so a point
        /// on a shared edge belongs to the left cell. Returns null when there is no event, no
        /// layout yet, or the pointer is outside every cell.
        /// </summary>
        private WGVChromosomeVM FindSelectedChromosome(MouseEventArgs e)
        {
            if (e == null || _chromosomesRect == null || _chromosomesRect.Count == 0)
            {
                return null;
            }

            var mousePos = e.GetPosition(this);

            for (var i = 0; i < _chromosomesRect.Count; i ++)
            {
                var rect = _chromosomesRect[i].Item1;

                if (mousePos.X >= rect.Left && mousePos.X <= rect.Right && mousePos.Y >= rect.Top && mousePos.Y <= rect.Bottom)
                {
                    return _chromosomesRect[i].Item2;
                }
            }

            return null;
        }

        /// <summary>
        /// Raises ChromosomeMouseClicked with the hit cell as source, including the "All" cell. The
        /// press is marked handled even when no cell was hit.
        /// </summary>
        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            var wgvChromosome = FindSelectedChromosome(e);

            if (wgvChromosome != null)
            {
                RaiseEvent(new RoutedEventArgs(ChromosomeMouseClickedEvent, wgvChromosome));
            }

            e.Handled = true;

            base.OnMouseLeftButtonDown(e);
        }

        /// <summary>
        /// Each move re-evaluates the cell under the pointer; because SelectedChromosome affects
        /// render, a change redraws the highlight and the bold label.
        /// </summary>
        protected override void OnMouseMove(MouseEventArgs e)
        {
            SelectedChromosome = FindSelectedChromosome(e);

            base.OnMouseMove(e);
        }

        /// <summary>
        /// Clears the hover so that no cell stays highlighted after the pointer leaves.
        /// </summary>
        protected override void OnMouseLeave(MouseEventArgs e)
        {
            SelectedChromosome = null;

            base.OnMouseLeave(e);
        }
    }
}
