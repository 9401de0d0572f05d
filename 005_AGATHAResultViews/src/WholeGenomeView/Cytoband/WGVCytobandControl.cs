/*
 * Draws the cytoband bands of every chromosome visible in the whole-genome view and shows a band's
 * id in a tooltip under the mouse. OnRender takes the tab view model from DataContext, turns the
 * Location property into a horizontal scale, and hands each wide enough chromosome to
 * DrawChromosome, once per half when it has both acen bands. DrawChromosome fills each band with a
 * frozen gradient brush chosen by stain, labels it when the text fits, and stores its rectangle in
 * _cytobandRects. Mouse handlers hit-test that list, so tooltips reflect the last render.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media;

using AGATHA_Resources;
using AGATHA_ResultViews.WholeGenomeView.Cytoband;
using AGATHA_ResultViews.WholeGenomeView.Lib;
using AGATHA_ResultViews.WholeGenomeView.Lib.BaseClasses;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using AGATHA_ResultViews.Table.WholeGenomeView;

using DataAccess;
using AGATHA_ResultViews.WholeGenomeView.Lib.Data;
using System.Globalization;

namespace AGATHA_ResultViews.WholeGenomeView.Cytoband;

public class WGVCytobandControl : System.Windows.Controls.Control
{
    /// <summary>
    /// AffectsRender makes any change of the viewed range redraw the bands; ShowToolTip below does
    /// not affect rendering and only gates OnMouseMove.
    /// </summary>
    public static readonly DependencyProperty LocationProperty = DependencyProperty.Register(FullNameUtils.GetMemberName<WGVCytobandControl>(col => col.Location),
        typeof(GenomicLocation), typeof(WGVCytobandControl), new FrameworkPropertyMetadata(default(GenomicLocation), FrameworkPropertyMetadataOptions.AffectsRender));


    public static readonly DependencyProperty ShowToolTipProperty = DependencyProperty.Register(FullNameUtils.GetMemberName<WGVCytobandControl>(col => col.ShowToolTip),
        typeof(bool), typeof(WGVCytobandControl), new FrameworkPropertyMetadata(true));


    /// <summary>
    /// Chromosome ranges narrower than this many pixels on screen are skipped entirely.
    /// </summary>
    private const double MIN_CYTOBAND_WIDTH = 200;
    /// <summary>
    /// Pixel margin, converted to genome units per render, by which a chromosome outline may extend
    /// past each side of the view.
    /// </summary>
    private const double CYTOBAND_CLIP_WIDTH = 100;
    private const double ROUNDED_RADIUS = 8;

    private readonly TextToolTip _toolTip;

    private readonly IDictionary<GieStain, Brush> _stainBrushes = new Dictionary<GieStain, Brush>();
    private readonly IDictionary<GieStain, Brush> _fontBrushes = new Dictionary<GieStain, Brush>();

    /// <summary>
    /// Filled anew on every render with each drawn band rectangle and its band, in drawing order,
    /// for hit testing.
    /// </summary>
    private IList<Tuple<Rect, CytobandVM>> _cytobandRects = new List<Tuple<Rect, CytobandVM>>(0);

    public WGVCytobandControl()
    {
        SetUpBrushes();

        _toolTip = new TextToolTip();
        _toolTip.SetBackground(Colors.WhiteSmoke.GetAlphaColor(0.9).ToBrush());
        _toolTip.Placement = PlacementMode.Relative;
        _toolTip.PlacementTarget = this;

        ToolTip = _toolTip;
        // A very long show duration and zero delays let the tooltip appear at once and stay while
        // the mouse moves; opening is driven by OnMouseMove because OnToolTipOpening marks the
        // automatic opening handled.
        SetValue(ToolTipService.ShowDurationProperty, 9999999);
        SetValue(ToolTipService.BetweenShowDelayProperty, 0);
        SetValue(ToolTipService.InitialShowDelayProperty, 0);
    }

    public GenomicLocation Location
    {
        get => (GenomicLocation)GetValue(LocationProperty);
        set => SetValue(LocationProperty, value);
    }
    public bool ShowToolTip
    {
        get => (bool)GetValue(ShowToolTipProperty);
        set => SetValue(ShowToolTipProperty, value);
    }

    /// <summary>
    /// Every stain gets a background gradient and a label brush picked to contrast with it; stains
    /// left out here fall back to white background and black text in the lookup methods.
    /// </summary>
    private void SetUpBrushes()
    {
        this._stainBrushes[GieStain.gvar] = GetGradientBrush(Color.FromRgb(73, 73, 73));
        //white
        this._stainBrushes[GieStain.gneg] = GetGradientBrush(Colors.White);
        //lightgray
        this._stainBrushes[GieStain.gpos25] = GetGradientBrush(Colors.LightGray);
        //darkgray
        this._stainBrushes[GieStain.gpos50] = GetGradientBrush(Colors.DarkGray);
        //gray
        this._stainBrushes[GieStain.gpos75] = GetGradientBrush(Colors.Gray);
        //dimgray
        this._stainBrushes[GieStain.gpos100] = GetGradientBrush(Colors.DimGray);
        //red
        this._stainBrushes[GieStain.stalk] = GetGradientBrush(Color.FromRgb(205, 51, 51));
        //deep red
        this._stainBrushes[GieStain.acen] = GetGradientBrush(Color.FromRgb(138, 42, 39));

        // font
        this._fontBrushes[GieStain.gvar] = Brushes.White;
        this._fontBrushes[GieStain.gneg] = Brushes.Black;
        this._fontBrushes[GieStain.gpos25] = Brushes.Black;
        this._fontBrushes[GieStain.gpos50] = Brushes.White;
        this._fontBrushes[GieStain.gpos75] = Brushes.White;
        this._fontBrushes[GieStain.gpos100] = Brushes.White;
        this._fontBrushes[GieStain.stalk] = Brushes.White;
        this._fontBrushes[GieStain.acen] = Brushes.White;
    }

    protected override void OnMouseLeave(MouseEventArgs e)
    {
        // Closing and clearing here keeps a stale band id from showing when the pointer re-enters.
        if (_toolTip.IsOpen)
        {
            _toolTip.IsOpen = false;
        }
        _toolTip.Text = null;
        base.OnMouseLeave(e);
    }

    protected override void OnMouseMove(MouseEventArgs e)
    {
        if (ShowToolTip)
        {
            var point = e.GetPosition(this);
            // Hit-tests against the rectangles recorded by the last OnRender, not the current
            // layout.
            var cytobandVM = this.Find(point);
            if (cytobandVM != null)
            {
                _toolTip.Text = cytobandVM.Id;
                // Offsets are relative to this control because Placement is Relative, putting the
                // tooltip just right of and below the pointer.
                _toolTip.HorizontalOffset = point.X + 6;
                _toolTip.VerticalOffset = point.Y + 20;
                _toolTip.IsOpen = true;
            }
            else
            {
                _toolTip.IsOpen = false;
                _toolTip.Text = null;
            }
        }

        base.OnMouseMove(e);
    }

    private CytobandVM Find(Point pt)
    {
        // Searches from the end so that, where rectangles overlap, the band drawn last wins.
        for (var i = _cytobandRects.Count - 1; i >= 0; i--)
        {
            if (_cytobandRects[i].Item1.Contains(pt))
            {
                return _cytobandRects[i].Item2;
            }
        }
        return null;
    }

    private static Brush GetGradientBrush(Color color)
    {
        // Vertical gradient with stops at 0, 0.2, 0.5, 0.8 and 1, adjusting the base color's
        // brightness by -0.5 at the top edge, +0.2 in the middle and -0.75 at the bottom edge.
        var brush = new LinearGradientBrush(new GradientStopCollection(5)
        {
            new GradientStop(color.ChangeColorBrightness(-0.5f), 0),
            new GradientStop(color, 0.2),
            new GradientStop(color.ChangeColorBrightness(0.2f), 0.5),
            new GradientStop(color, 0.8),
            new GradientStop(color.ChangeColorBrightness(-0.75f), 1)
        });
        brush.StartPoint = new Point(0, 0);
        brush.EndPoint = new Point(0, 1);
        // Freezing makes the brush immutable so the one instance can be shared by every render.
        brush.Freeze();
        return brush;
    }

    protected override void OnRender(DrawingContext drawingContext)
    {
        // Reset before any early return so hit testing never uses rectangles from a previous
        // layout.
        this._cytobandRects = new List<Tuple<Rect, CytobandVM>>();

        var totalWidth = (int)ActualWidth;
        var totalHeight = (int)ActualHeight;

        var tabVM = DataContext as IWholeGenomeViewTabVM;
        var displayLocation = Location;

        if (tabVM == null || totalWidth <= 0 || totalHeight <= 0 || tabVM.CytobandTrack == null || !tabVM.ShowCytobands)
        {
            return;
        }

        var track = tabVM.CytobandTrack;
        var scaleX = displayLocation.GetWGVScaleX(totalWidth);
        if (scaleX <= 0)
        {
            // Reaching maximum zoom in.
            return;
        }

        // Each entry pairs a chromosome's on-screen rectangle with its chromosome data.
        var visibleChromosomes = WGVBackgroundControl.GetVisibleChromosomes(tabVM.Chromosomes, displayLocation, totalWidth, totalHeight, scaleX);
        if (visibleChromosomes.Count == 0)
        {
            return;
        }

        // Keeps all drawing, including outlines widened by the clip margin, inside the control;
        // popped after the loop.
        drawingContext.PushClip(new RectangleGeometry(new Rect(0, 0, totalWidth, totalHeight)));

        // Background stays null, so DrawChromosome draws no fill behind the bands, only the
        // border.
        Brush background = null;
        var borderPen =Brushes.DimGray.ToPen(1);

        foreach (var chromosome in visibleChromosomes)
        {
            var chrPosition = chromosome.Item1;
            var wgvChr = chromosome.Item2;
            if (chrPosition.Width < MIN_CYTOBAND_WIDTH || !track.CytobrandsByChr.TryGetValue(wgvChr.ChrKey, out var chrCytoband))
            {
                continue;
            }

            // Both halves are drawn as separate rounded shapes; without both acen bands the
            // chromosome is one shape over its full WGV range.
            if (chrCytoband.Acen1 != null && chrCytoband.Acen2 != null)
            {
                this.DrawChromosome(drawingContext, displayLocation, chrCytoband.WGVFirstHalf.GetValueOrDefault(), chrCytoband, scaleX, totalWidth, totalHeight, background, borderPen);
                this.DrawChromosome(drawingContext, displayLocation, chrCytoband.WGVSecondHalf.GetValueOrDefault(), chrCytoband, scaleX, totalWidth, totalHeight, background, borderPen);
            }
            else
            {
                this.DrawChromosome(drawingContext, displayLocation, chrCytoband.WGVLocation, chrCytoband, scaleX, totalWidth, totalHeight, background, borderPen);
            }
        }

        drawingContext.Pop();

        base.OnRender(drawingContext);
    }

    private void DrawChromosome(DrawingContext drawingContext,
        GenomicLocation currentLocation, GenomicLocation displayLocation, ChrCytobandVM chrCytoband,
        double scaleX, int width, int height,
        Brush chrBackgroundBrush = null, Pen chrBorderPen = null)
    {
        // Example: at 0.001 pixels per base the 100-pixel margin becomes 100000 bases added on
        // each side of the view.
        var clipGap = (long)(CYTOBAND_CLIP_WIDTH / scaleX);
        var clipLocation = new GenomicLocation(currentLocation.Start - clipGap, currentLocation.Stop + clipGap);

        // The chromosome range is clamped to the widened view, so rounded ends lying off screen
        // stay outside the visible area instead of appearing at the edge.
        var chrRect = this.GetRect(currentLocation, displayLocation, clipLocation, scaleX, height);
        if (chrBorderPen != null)
        {
            // With a border the clip grows by one pixel so the stroke drawn at a half-pixel offset
            // below is not cut off.
            drawingContext.PushClip(new RectangleGeometry(new Rect(chrRect.X, chrRect.Y, chrRect.Width + 1, chrRect.Height + 1), ROUNDED_RADIUS, ROUNDED_RADIUS));
        }
        else
        {
            drawingContext.PushClip(new RectangleGeometry(chrRect, ROUNDED_RADIUS, ROUNDED_RADIUS)); 
        }
        if (chrBackgroundBrush != null)
        {
            drawingContext.DrawRoundedRectangle(chrBackgroundBrush, null, chrRect, ROUNDED_RADIUS, ROUNDED_RADIUS);
        }

        var heightHalf = height / 2.0;
        var culture = CultureInfo.CurrentUICulture;

        foreach (var clip in chrCytoband.Cytobands)
        {
            // Both breaks assume the bands are ordered by WGV start; once one starts past the view
            // or past this half, no later band can be drawn.
            if (clip.WGVLocation.Start > currentLocation.Stop)
            {
                break;
            }
            if (clip.WGVLocation.Start > displayLocation.Stop)
            {
                break;
            }

            // Skips bands ending before the view or before this half begins.
            if (!clip.WGVLocation.Overlaps(currentLocation))
            {
                continue;
            }
            if (!clip.WGVLocation.Overlaps(displayLocation))
            {
                continue;
            }
            // The band rectangle is clamped to the view, so a partly visible band reaches only to
            // the control edge.
            var rect = this.GetRect(currentLocation, clip.WGVLocation, currentLocation, scaleX, height);
            drawingContext.DrawRectangle(GetStainBrush(clip.Stain), null, rect);

            _cytobandRects.Add(new Tuple<Rect, CytobandVM>(rect, clip));

            // Cheap pre-check before measuring: an id of 5 characters needs more than 12.5 pixels;
            // the measured width check below then needs at least 2 pixels to spare.
            if (rect.Width > 5 && !string.IsNullOrEmpty(clip.Id) && rect.Width > clip.Id.Length * 2.5)
            {
                var fmtTxt = new FormattedText(clip.Id, culture, System.Windows.FlowDirection.LeftToRight, ResourcesUtils.DefaultTypefaceBold, 11,
                            GetStainFontBrush(clip.Stain), ResourcesUtils.GetPixelsPerDip(this));
                fmtTxt.Trimming = TextTrimming.None;
                fmtTxt.MaxLineCount = 1;
                if (rect.Width <= fmtTxt.Width + 2)
                {
                    continue;
                }
                // The label is centered in the band, then shifted to stay within 0 and the control
                // width minus the text width and one pixel.
                var x = Utils.FastRound(rect.X + rect.Width / 2.0 - fmtTxt.Width / 2.0);
                var y = Utils.FastRound(heightHalf - fmtTxt.Height / 2.0) - 1;
                if (x < 0)
                {
                    x = 0;
                }
                if (x + fmtTxt.Width + 1 > width)
                {
                    x = Utils.FastRound(width - fmtTxt.Width - 1);
                }
                drawingContext.DrawText(fmtTxt, new Point(x, y));
            }
        }

        if (chrBorderPen != null)
        {
            // Offsetting by half a pixel puts the one-pixel stroke on whole pixels; drawn after
            // the bands so it lies on top of them.
            drawingContext.DrawRoundedRectangle(null, chrBorderPen, new Rect(chrRect.X + 0.5, chrRect.Y + 0.5, chrRect.Width, chrRect.Height), ROUNDED_RADIUS, ROUNDED_RADIUS);
        }
        // Removes the rounded clip pushed at the start of this method, pairing each chromosome
        // half with one push.
        drawingContext.Pop();
    }

    private Brush GetStainBrush(GieStain stain)
    {
        if (this._stainBrushes.TryGetValue(stain, out var brush))
        {
            return brush;
        }
        return Brushes.White;
    }
    private Brush GetStainFontBrush(GieStain stain)
    {
        if (this._fontBrushes.TryGetValue(stain, out var brush))
        {
            return brush;
        }
        return Brushes.Black;
    }

    /// <summary>
    /// Clamps the range to limitLocation, then measures pixels from currentLocation.Start; for
    /// example with start 1000, scale 0.01, range 1500 to 3000 and limit 0 to 2000, x0 is 5 and x1
    /// is 10, spanning the full height.
    /// </summary>
    private Rect GetRect(GenomicLocation currentLocation, GenomicLocation displayLocation, GenomicLocation limitLocation, double scaleX, int height)
    {
        var start = displayLocation.Start;
        var stop = displayLocation.Stop;
        if (start < limitLocation.Start)
        {
            start = limitLocation.Start;
        }
        if (stop > limitLocation.Stop)
        {
            stop = limitLocation.Stop;
        }
        var x0 = Utils.FastRound((start - currentLocation.Start) * scaleX);
        var x1 = Utils.FastRound((stop - currentLocation.Start) * scaleX);
        return new Rect(new Point(x0, 0), new Point(x1, height));
    }

    protected override void OnToolTipOpening(ToolTipEventArgs e)
    {
        // Handling the event suppresses the automatic tooltip, so it only opens from OnMouseMove
        // at the computed position.
        e.Handled = true;
        base.OnToolTipOpening(e);
    }
}
