/*
 * Renders a genome annotation track as a bitmap of stacked, colored bars with labels, and draws
 * outlines around selected annotations. GetBitmapSource returns the cached bitmap when size,
 * location, range, colors and selection counter all match the last render. Otherwise it records a
 * LoadTrackRequest, marking any older differing one obsolete, and renders either on a Task.Run
 * worker or inline. It always returns the last completed bitmap, so a background result only
 * appears on a later call after RefreshFlag is bumped. The _last* cache keys, _loadRequest and
 * ItemLocations are shared between the caller and the worker and are changed under SyncObject.
 */
using AGATHA_ResultViews.Graph;
using AGATHA_ResultViews.WholeGenomeView.Lib;
using AGATHA_ResultViews.WholeGenomeView.Lib.Graph;
using AGATHA_Resources;
using DataAccess;
using DataAccess.Interfaces;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Text;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using BitmapSource = System.Windows.Media.Imaging.BitmapSource;
using Brush = System.Drawing.Brush;
using Color = System.Windows.Media.Color;
using DrawingColor = System.Drawing.Color;
using DrawingFontStyle = System.Drawing.FontStyle;
using Font = System.Drawing.Font;
using FontFamily = System.Drawing.FontFamily;

namespace AGATHA_ResultViews.WholeGenomeView.Annotation
{
    public class WGVTrackVM_Annotation : WGVSelectableTrackVM<WGVAnnotation>
    {
        /// <summary>
        /// Set once annotations are loaded and their colors computed. ClearCache does not reset it,
        /// so annotations are loaded only once per instance.
        /// </summary>
        private bool _initialized;
        private readonly IWGVChromosomeCollection _chromosomes;
        /// <summary>
        /// Keys of the last completed bitmap, compared in GetBitmapSource to decide whether it can
        /// be reused. The int.MinValue sizes never equal a real width or height, so they force a
        /// render.
        /// </summary>
        private GraphRange _lastRangeY;
        private int _lastWidth = int.MinValue;
        private int _lastHeight = int.MinValue;
        private GenomicLocation _lastLocation;
        private BitmapSource _lastBitmapSource;
        private Color _lastTrackDataColor1;
        private Color _lastTrackDataColor2;
        /// <summary>
        /// Bumped by RefreshSelection. The stored copy starts at -1, which differs from the initial
        /// 0, so the first call cannot be a cache hit.
        /// </summary>
        private int _selectionRefreshFlag;
        private int _lastSelectionRefreshFlag = -1;
        /// <summary>
        /// Newest pending render request. RefreshSelection and ClearCache set it to null, which
        /// makes a running worker stop at its next obsolescence check.
        /// </summary>
        private LoadTrackRequest _loadRequest;
        protected List<ITableColumn> _otherAnnotationCols;


        public override WGVTrackType TrackType => WGVTrackType.Annotation;
        public List<WGVAnnotation> Annotations { get; private set; }
        /// <summary>
        /// Palette produced by the color retriever and indexed by each annotation's ColorIndex.
        /// When it is null or empty, drawing falls back to the two track colors.
        /// </summary>
        private Color[] _colors;

        
        public WGVTrackVM_Annotation(
            string trackName,
            WGVSampleVM sample,
            WGVDataTypeVM dataType,
            ViewProperty<WGVColorMode> colorMode,
            ViewProperty<WGVSortMode> sortMode,
            Action<object, GenomicLocation> onTrackRegionSelected,
            Action<object ,WGVAnnotation> onTrackItemSelected,
            IWGVChromosomeCollection chromosomes  
        )
            :base(trackName, sample, dataType, colorMode, null, onTrackRegionSelected, onTrackItemSelected)
            
        {
            _chromosomes = chromosomes;
        }

        private void LoadAnnotations(CancellationToken cancelToken)
        {
            WGVDataTypeVM_Annotation dataType = (WGVDataTypeVM_Annotation)TrackDataType;
            // The data type fills both the annotation list and the extra columns that tooltips and
            // subclasses read. HasData is derived from the list count.
            dataType.LoadAnnotations(out List<WGVAnnotation> annotations, out _otherAnnotationCols, cancelToken);
            HasData = annotations.Count > 0;
            Annotations = annotations;
        }

        protected virtual void UpdateAnnotationsColors(Color color1, Color color2)
        {
            // Colors can only be assigned once annotations exist and the data type supplies a
            // retriever. Otherwise _colors keeps its previous value.
            if (Annotations == null || Annotations.Count == 0)
                return;
            WGVDataTypeVM_Annotation dataType = (WGVDataTypeVM_Annotation)TrackDataType;
            if (dataType.AnnotationColorRetriever == null)
                return;
            dataType.AnnotationColorRetriever.UpdateAnnotationColors(Annotations, _otherAnnotationCols, color1, color2, out _colors);
        }

        /// <summary>
        /// Hook that runs once, under the lock, right after the first load and before colors are
        /// computed. Subclasses build per-annotation data here.
        /// </summary>
        protected virtual void OnAnnotationsLoaded()
        { }

        /// <summary>
        /// Render loop run either on a worker task or inline. After each pass it checks whether a
        /// newer request replaced this one and, if so, renders again with it instead of starting
        /// another task. IsLoading is always cleared on exit, including early returns on
        /// obsolescence or cancellation, and under the lock that found no newer request, so a
        /// request posted after that starts its own task.
        /// </summary>
        private void GetBitmapSource_Background(LoadTrackRequest loadRequest, object syncObj)
        {
            try
            {
                while (true)
                {
                    // An obsolete request is replaced by the newest pending one. If none remains,
                    // or that one is obsolete too, the loop ends and RefreshFlag is bumped.
                    if (loadRequest.Obsoleted)
                    {
                        lock (syncObj)
                        {
                            if (_loadRequest == null || _loadRequest.Obsoleted)
                            {
                                IsLoading = false;
                                RefreshFlag++;
                                return;
                            }

                            loadRequest = _loadRequest;
                        }
                    }

                    // A color change since the last completed render means the color assignment
                    // must be recomputed before drawing.
                    bool redrawItemLocations = loadRequest.TrackDataColor1 != _lastTrackDataColor1 || loadRequest.TrackDataColor2 != _lastTrackDataColor2;
                    List<SelectableItemInfo<WGVAnnotation>> annotationLocations = new List<SelectableItemInfo<WGVAnnotation>>();
                    BitmapSource bitmap;
                    lock (syncObj)
                    {
                        if (!_initialized)
                        {
                            try
                            {
                                // Loading happens only on the first pass. Later passes reuse
                                // Annotations, and only colors and layout are recomputed.
                                LoadAnnotations(loadRequest.CancelToken);
                            }
                            catch (OperationCanceledException)
                            {
                                // On cancellation _initialized stays false, so the next request
                                // tries the load again. RefreshFlag is not bumped here.
                                IsLoading = false;
                                return;
                            }
                            OnAnnotationsLoaded();
                            UpdateAnnotationsColors(loadRequest.TrackDataColor1, loadRequest.TrackDataColor2);
                            // Colors were just computed from this request's colors, so the
                            // recompute below would be redundant.
                            redrawItemLocations = false;
                            _initialized = true;
                        }
                    }

                    // Going back to the top makes the obsolescence check swap in the newest
                    // request before any drawing work.
                    if (loadRequest.Obsoleted)
                        continue;

                    if (redrawItemLocations)
                    {
                        lock (syncObj)
                        {
                            UpdateAnnotationsColors(loadRequest.TrackDataColor1, loadRequest.TrackDataColor2);
                        }
                    }

                    bitmap = _lastBitmapSource;
                    using (DirectBitmap directBitmap = new DirectBitmap(loadRequest.Width, loadRequest.Height))
                    {
                        using (Graphics graphics = Graphics.FromImage(directBitmap.Bitmap))
                        {
                            // A continue inside the using blocks disposes the bitmap and graphics
                            // before the loop retries with the newer request.
                            if (loadRequest.Obsoleted)
                                continue;

                            // Settings chosen for speed: no antialiasing, and one-bit grid-fitted
                            // text.
                            graphics.CompositingQuality = CompositingQuality.HighSpeed;
                            graphics.InterpolationMode = InterpolationMode.Low;
                            graphics.PixelOffsetMode = PixelOffsetMode.None;
                            graphics.SmoothingMode = SmoothingMode.None;
                            graphics.TextRenderingHint = TextRenderingHint.SingleBitPerPixelGridFit;

                            Color[] colors = _colors;
                            if (colors == null || colors.Length == 0)
                                colors = new Color[] { loadRequest.TrackDataColor1, loadRequest.TrackDataColor2 };
                            OnDrawBitmap(directBitmap, graphics, loadRequest.Location, loadRequest.Width, loadRequest.Height, loadRequest.RangeY, loadRequest.YScale, loadRequest.XScale, colors, annotationLocations);

                            if (loadRequest.Obsoleted)
                                continue;

                            // Freezing lets the WPF bitmap, created on this thread, be used from
                            // the UI thread.
                            bitmap = directBitmap.ToBitmapSource();
                            bitmap.Freeze();
                        }
                    }

                    // Commits this pass: the cache keys, the bitmap, and the clickable item
                    // rectangles, which are replaced wholesale.
                    lock (syncObj)
                    {
                        _lastRangeY = loadRequest.RangeY;
                        _lastWidth = loadRequest.Width;
                        _lastHeight = loadRequest.Height;
                        _lastLocation = loadRequest.Location;
                        _lastTrackDataColor1 = loadRequest.TrackDataColor1;
                        _lastTrackDataColor2 = loadRequest.TrackDataColor2;
                        _lastBitmapSource = bitmap;
                        _lastSelectionRefreshFlag = loadRequest.SelectionRefreshFlag;
                        ItemLocations.Clear();
                        ItemLocations.AddRange(annotationLocations);

                        bool again = false;
                        if (_loadRequest != null)
                        {
                            // Checked under the same lock that clears IsLoading. A request posted
                            // after this point finds IsLoading false and starts its own render.
                            if (loadRequest.Obsoleted || loadRequest.HasChanged(_loadRequest))
                            {
                                again = true;
                                loadRequest = _loadRequest;
                            }
                        }
                        if (!again)
                        {
                            IsLoading = false;
                            RefreshFlag++;
                            return;
                        }
                    }
                }
            }
            catch
            {
                // Clearing IsLoading on failure lets a later GetBitmapSource call start a new
                // render. Without it, rendering would never resume.
                IsLoading = false;
                throw;
            }
        }

        public override BitmapSource GetBitmapSource(int width, int height, GenomicLocation location, GraphRange rangeY, double xScale, double yScale, out WGVTrackItemLabelList labels)
        {
            // Read once so that the request and its comparisons use one consistent pair of colors.
            Color trackDataColor1 = TrackDataColor1;
            Color trackDataColor2 = TrackDataColor2;
            labels = null;
            lock (SyncObject)
            {                
                if (_lastBitmapSource != null && _lastRangeY == rangeY && _lastWidth == width && _lastHeight == height && _lastLocation == location && 
                    _lastTrackDataColor1 == TrackDataColor1 && _lastTrackDataColor2 == TrackDataColor2 && _lastSelectionRefreshFlag == _selectionRefreshFlag)
                        return _lastBitmapSource;

                LoadTrackRequest newLoadRequest = new LoadTrackRequest(width, height, location, rangeY, xScale, yScale, trackDataColor1, trackDataColor2, _selectionRefreshFlag);
                // An identical pending request is kept as it is. Only a differing one replaces it,
                // and the old one is marked obsolete so its worker switches over.
                if (_loadRequest == null || _loadRequest.HasChanged(newLoadRequest))
                {
                    if (_loadRequest != null)
                        _loadRequest.Obsoleted = true;
                    _loadRequest = newLoadRequest;
                }

                // _initialized is tested first, so Annotations is read only after it has been
                // loaded. Rendering goes to a worker for the first load, for more than 100000
                // annotations, or for a size different from the last render (including after
                // ClearCache).
                bool loadInBackground = !_initialized || Annotations.Count > 100000 || _lastWidth != width || _lastHeight != height;
                // If a render is already running, nothing new is started. That loop picks up
                // _loadRequest when it finishes its current pass.
                if (!IsLoading)
                {
                    if (loadInBackground)
                    {
                        IsLoading = true;
                        Task.Run(() =>
                        {
                            using (newLoadRequest)
                            {
                                GetBitmapSource_Background(newLoadRequest, SyncObject);
                            }
                        });
                    }
                    else
                    {
                        using (newLoadRequest)
                        {
                            // The inline path runs while the caller already holds SyncObject, so a
                            // fresh lock object is enough for the loop's own locking.
                            GetBitmapSource_Background(newLoadRequest, new object());
                        }
                    }
                }
                // This may be null before the first render completes, or the previous picture
                // while a worker is still busy.
                return _lastBitmapSource;
            }
        }

        protected virtual void OnDrawBitmap(DirectBitmap bitmap, Graphics g, GenomicLocation location, int width, int height, GraphRange rangeY, double yScale, double xScale, Color[] colors, List<SelectableItemInfo<WGVAnnotation>> annotationLocations)
        {
            long startX = (long)location.Start;
            double max = rangeY.Max;
            
            // Each row is a 14-pixel bar plus a 2-pixel gap. For example, a height of 50 gives 50
            // / 16 = 3 rows. A height below 16 gives no rows, so nothing is drawn and no item
            // locations are recorded.
            int lineHeight = 14 + 2;
            int rowCount = (int)(height / (double)lineHeight);
            if(rowCount == 0)
                return;

            // rows[j] holds the right edge x2 of the last bar placed in row j. A value of -1 means
            // the row is empty.
            int[] rows = new int[rowCount];
            
            for (int i = 0; i < rows.Length; i++)
                rows[i] = -1;


            Brush[] fontColors = new Brush[colors.Length];
            int[] argbColors = new int[colors.Length];

            for (int i = 0; i < colors.Length; i++)
            {
                DrawingColor dc = colors[i].ToDrawingColor();
                fontColors[i] = new System.Drawing.SolidBrush(dc);
                argbColors[i] = dc.ToArgb();
            }

            Font font = new Font(FontFamily.GenericSansSerif, 8f);
            Brush textColor = System.Drawing.Brushes.White;

            List<SelectedAnnotation> selectedAnnotations = new List<SelectedAnnotation>();
            for (int i = 0; i < Annotations.Count; i++)
            {               
                WGVAnnotation row = Annotations[i];
                // Scanning stops at the first annotation that starts more than 1000 positions past
                // the visible stop. Later entries are never drawn, so this relies on Annotations
                // being ordered by start.
                if(!location.Overlaps(row.WGVLocation))                
                {
                    if (row.WGVLocation.Start > location.Stop + 1000)
                        break;
                    continue;
                }

                // Genomic positions become pixels relative to the view start. For example, start
                // 1500, view start 1000 and xScale 0.1 give x1 = 50. Values can be negative or
                // beyond width for bars that are only partly visible.
                int x1 = ((row.WGVLocation.Start - startX) * xScale).FastRound();
                int x2 = ((row.WGVLocation.Stop - startX) * xScale).FastRound();
                
                int rowIndex = -1;
                // Greedy packing: the bar goes into the first row whose last bar ends strictly
                // left of x1. For example, bars 0–10, 5–20 and 12–30 land in rows 0, 1 and 0.
                for(int j = 0; j < rows.Length; j++)
                {
                    if(x1 > rows[j])
                    {
                        rowIndex = j;
                        break;
                    }
                }
                int y1;
                if (rowIndex == -1)
                {
                    // When every row is occupied at x1, the bar is drawn overlapping in the row
                    // whose last bar ends furthest left.
                    int minRowIndex = 0;
                    int minValue = rows[0];

                    for (int j = 1; j < rows.Length; j++)
                    {
                        if (rows[j] < minValue)
                        {
                            minValue = rows[j];
                            minRowIndex = j;
                        }
                    }
                    rowIndex = minRowIndex;
                    y1 = rowIndex * lineHeight;
                }
                else
                {
                    y1 = rowIndex * lineHeight;
                }

                // A ColorIndex outside the palette falls back to the first color.
                int argbColor = (row.ColorIndex < 0 || row.ColorIndex >= colors.Length) ? argbColors[0] : argbColors[row.ColorIndex];

                int y2 = y1 + 14 - 1;
                bitmap.FillRectangle(x1, y1, x2, y2, argbColor);
                if (row.IsSelected)
                    selectedAnnotations.Add(new SelectedAnnotation(x1, x2, y1, y2));
                
                annotationLocations.Add(new SelectableItemInfo<WGVAnnotation>(x1, x2, y1, y2, row));
                // Labels are tried only on bars at least 10 pixels wide. A cheap estimate of 2.4
                // pixels per character, such as 24 for a 10-character name, filters names before
                // the costlier MeasureString.
                if ((x2 - x1) >= 10 && !string.IsNullOrEmpty(row.DisplayName))
                {
                    const double symbolLength = 2.4;
                    int rectw = Math.Max(1, x2 - x1);
                    double estimatedLeft = row.DisplayName.Length * symbolLength;
                    if (estimatedLeft <= rectw)
                    {
                        int drawX1 = x1 < 0 ? 0 : x1;
                        // drawX2 is the visible width of the bar, clipped to the bitmap. For
                        // example, x1 = -20, x2 = 50 and width 40 give drawX1 = 0 and drawX2 = 39.
                        int drawX2 = (x2 >= width ? width - 1 : x2) - drawX1;
                        if (estimatedLeft <= drawX2)
                        {
                            SizeF size = g.MeasureString(row.DisplayName, font);
                            if (size.Width <= drawX2)
                            {
                                // The label is centered on the bar, then shifted so it stays
                                // inside 0 to width - 1.
                                float dx = (x1 + rectw / 2f) - (size.Width / 2f);
                                if (dx < 0)
                                    dx = 0;

                                if (dx + size.Width >= width)
                                    dx = width - size.Width - 1;
                                g.DrawString(row.DisplayName, font, textColor, dx, y1);
                            }
                        }
                    }
                }                
                // The row's end is updated even when the bar was placed by overlapping, so the
                // next bar compares against this one.
                rows[rowIndex] = x2;
            }
            DrawSelection(bitmap, selectedAnnotations);
        }

        protected class SelectedAnnotation
        {
            public int X1 { get; set; }
            public int X2 { get; set; }
            public int Y1 { get; set; }
            public int Y2 { get; set; }
            public SelectedAnnotation(int x1, int x2, int y1, int y2)
            {
                X1 = x1;
                X2 = x2;
                Y1 = y1;
                Y2 = y2;
            }
        }
        
        /// <summary>
        /// Each selected bar gets two purple outlines one pixel apart, giving a frame that reaches
        /// 2 to 3 pixels beyond the bar on each side.
        /// </summary>
        protected void DrawSelection(DirectBitmap bitmap, List<SelectedAnnotation> selectedAnnotations)
        {
            int red = DrawingColor.Purple.ToArgb();
            
            foreach (SelectedAnnotation selectedAnnotation in selectedAnnotations)
            {
                bitmap.DrawRectangle(selectedAnnotation.X1 - 2, selectedAnnotation.Y1 + 1, selectedAnnotation.X2 + 2, selectedAnnotation.Y2 - 1, red);
                bitmap.DrawRectangle(selectedAnnotation.X1 - 3, selectedAnnotation.Y1, selectedAnnotation.X2 + 3, selectedAnnotation.Y2, red);
            }
        }

        public void RefreshSelection()
        {
            lock(SyncObject)
            {
                // The new counter value makes the cached bitmap stale and makes the next request
                // differ from any earlier one. Dropping _loadRequest tells a running worker to
                // stop rather than finish a render that would show the old selection.
                _selectionRefreshFlag++;
                if (_loadRequest != null)
                {
                    _loadRequest.Obsoleted = true;
                    _loadRequest = null;
                }
                RefreshFlag++;
            }
        }

        public override void ClearCache()
        {
            lock(SyncObject)
            {
                // These are the same sentinel values the fields start with, so the next
                // GetBitmapSource renders again, and it does so on a worker because _lastWidth no
                // longer matches.
                _lastRangeY = new GraphRange();
                _lastWidth = int.MinValue;
                _lastHeight = int.MinValue;
                _lastTrackDataColor1 = new Color();
                _lastTrackDataColor2 = new Color();
                _lastLocation = new GenomicLocation();
                _lastBitmapSource = null;
                _lastSelectionRefreshFlag = -1;
                if (_loadRequest != null)
                {
                    _loadRequest.Obsoleted = true;
                    _loadRequest = null;
                }
            }
        }

        public override bool GetMinAndMax(out double min, out double max)
        {
            // The track has no numeric value range, so it reports none.
            min = double.NaN;
            max = double.NaN;
            return false;
        }

        /// <summary>
        /// Lazy iterator: the list reference is taken under the lock when enumeration begins, not
        /// when the method is called. Before the first load there is no list, and nothing is
        /// yielded.
        /// </summary>
        public IEnumerable<WGVAnnotation> GetSelectedEntries(GenomicLocation location)
        {
            List<WGVAnnotation> annotations;
            lock (SyncObject)
            {
                annotations = Annotations;
            }
            if (annotations == null)
                yield break;
            foreach(WGVAnnotation annotation in annotations)
            {
                if (annotation.WGVLocation.Overlaps(location))
                    yield return annotation;
            }
        }

        public override bool IsItemSelected(WGVAnnotation item)
        {
            return item.IsSelected;
        }

        public override void ClearSelection()
        {
            List<WGVAnnotation> displayAnnotations = Annotations;
            if(displayAnnotations == null || displayAnnotations.Count == 0)
                return;
            bool selectionChanged = false;
            // Annotations is read without the lock, and a redraw is requested only when at least
            // one selection actually changed.
            foreach (WGVAnnotation annotation in displayAnnotations)
            {
                if(annotation.IsSelected)
                {
                    selectionChanged = true;
                    annotation.IsSelected = false;
                }
            }
            if (selectionChanged)
                RefreshSelection();
        }

        public override GenomicLocation? GetSelectedItemsLocation()
        {
            List<WGVAnnotation> displayAnnotations;
            lock (SyncObject)
            {
                displayAnnotations = Annotations;
            }

            if (displayAnnotations == null || displayAnnotations.Count == 0)
                return null;
            long min = long.MaxValue;
            long max = long.MinValue;
            foreach(WGVAnnotation annotation in displayAnnotations)
            {
                if(annotation.IsSelected)
                {
                    if (annotation.WGVLocation.Start < min)
                        min = annotation.WGVLocation.Start;
                    if (annotation.WGVLocation.Stop > max)
                        max = annotation.WGVLocation.Stop;
                }
            }
            // When nothing is selected, min stays at long.MaxValue and null is returned. A single
            // selected annotation whose start equals its stop also gives null, because min equals
            // max.
            if(min < max)
                return new GenomicLocation(min, max);
            return null;
        }

        protected override List<Tuple<string, string>> OnGetToolTipInfos(WGVAnnotation item)
        {
            List<Tuple<string, string>> infos = new List<Tuple<string, string>>();
            if(!string.IsNullOrEmpty(item.DisplayName))
                infos.Add(new Tuple<string, string>(null, item.DisplayName));

            var chr = _chromosomes.GetChromosome(item.ChrKey);
            if (chr != null)
                infos.Add(new Tuple<string, string>("Chr", chr.Shortname));

            // Min and Max come from Location, not from WGVLocation, which drawing uses.
            infos.Add(new Tuple<string, string>("Min", item.Location.Start.ToString()));
            infos.Add(new Tuple<string, string>("Max", item.Location.Stop.ToString()));

            if(_otherAnnotationCols != null)
            {
                string text;
                foreach (ITableColumn column in _otherAnnotationCols)
                {
                    // Only converter columns can produce display text, and empty values are left
                    // out.
                    if (column is IConverterTableColumn convertedColumn && convertedColumn.TryGetValue(item.Row, out text) && !string.IsNullOrEmpty(text))
                        infos.Add(new Tuple<string, string>(column.DisplayName, text));
                }
            }
            return infos;
        }
        
        private class LoadTrackRequest : IDisposable
        {
            public readonly int Width;
            public readonly int Height;
            public readonly GenomicLocation Location;
            public readonly GraphRange RangeY;
            public readonly double XScale;
            public readonly double YScale;
            public Color TrackDataColor1;
            public Color TrackDataColor2;
            /// <summary>
            /// Written under the lock by GetBitmapSource, RefreshSelection and ClearCache, but read
            /// without the lock inside the render loop. volatile makes those reads see the latest
            /// value.
            /// </summary>
            public volatile bool Obsoleted;
            public readonly int SelectionRefreshFlag;
            public readonly CancellationToken CancelToken;

            public LoadTrackRequest(int width, int height, GenomicLocation location, GraphRange rangeY, double xScale, double yScale, Color trackDataColor1, Color trackDataColor2, 
                int selectionRefreshFlag)
            {
                Width = width;
                Height = height;
                Location = location;
                RangeY = rangeY;
                XScale = xScale;
                YScale = yScale;
                TrackDataColor1 = trackDataColor1;
                TrackDataColor2 = trackDataColor2;
                SelectionRefreshFlag = selectionRefreshFlag;
                CancelToken = new CancellationToken();
            }

            public bool HasChanged(LoadTrackRequest other)
            {
                // Every render parameter is compared. Obsoleted and CancelToken are left out, so
                // two requests for the same picture count as unchanged.
                if (Width != other.Width ||
                    Height != other.Height ||
                    Location != other.Location ||
                    RangeY != other.RangeY ||
                    XScale != other.XScale ||
                    YScale != other.YScale ||
                    TrackDataColor1 != other.TrackDataColor1 ||
                    TrackDataColor2 != other.TrackDataColor2 ||
                    SelectionRefreshFlag != other.SelectionRefreshFlag)
                    return true;
                return false;
            }

            public void Dispose()
            {
            }
        }
    }    
}
