/*
 * A genome track that draws segments as filled bars into a cached bitmap, working out hit areas
 * for selection and tooltips as it draws. GetBitmapSource returns the cached bitmap when its
 * parameters match. Otherwise it records a new LoadTrackRequest, marks the old one obsolete, and
 * renders either on a pool thread or on the calling thread. The render routine first maps segment
 * coordinates to genome-wide positions and sorts the segments, once. It then draws and publishes
 * the bitmap, its parameters and the hit areas under _syncObject, and loops again whenever a
 * newer, different request came in meanwhile. RefreshSelection and ClearCache force a redraw by
 * changing the cache key or resetting it.
 */
using AGATHA_ResultViews.Graph;
using AGATHA_ResultViews.Table;
using AGATHA_ResultViews.Table.Column;
using AGATHA_ResultViews.WholeGenomeView.Lib;
using AGATHA_ResultViews.WholeGenomeView.Lib.Graph;
using AGATHA_Resources;
using DataAccess;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace AGATHA_ResultViews.WholeGenomeView
{
    public class WGVTrackVM_Segment : WGVSelectableTrackVM<WGVSegment>
    {
        /// <summary>
        /// Set after every segment's WGVLocation has been translated and the list sorted; it is
        /// read and written under the lock.
        /// </summary>
        private bool _initialized;
        private readonly IWGVChromosomeCollection _chromosomes;

        /// <summary>
        /// A snapshot of one render's parameters. The caller sets Obsoleted when a newer request
        /// replaces it; the field is volatile so a running render sees the change at its next
        /// check.
        /// </summary>
        private class LoadTrackRequest
        {
            public readonly int Width;
            public readonly int Height;
            public readonly GenomicLocation Location;
            public readonly GraphRange RangeY;
            public readonly double XScale;
            public readonly double YScale;
            public Color TrackDataColor1;
            public Color TrackDataColor2;
            public volatile bool Obsoleted;
            public readonly int SelectionRefreshFlag;

            public LoadTrackRequest(int width, int height, GenomicLocation location, GraphRange rangeY, double xScale, double yScale, Color trackDataColor1, Color trackDataColor2, int selectionRefreshFlag)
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
            }

            /// <summary>
            /// Compares every parameter except Obsoleted, so two requests for the same view count
            /// as equal.
            /// </summary>
            public bool HasChanged(LoadTrackRequest other)
            {
                if (Width != other.Width || Height != other.Height || Location != other.Location ||
                    RangeY != other.RangeY || XScale != other.XScale || YScale != other.YScale ||
                    TrackDataColor1 != other.TrackDataColor1 || TrackDataColor2 != other.TrackDataColor2 ||
                    SelectionRefreshFlag != other.SelectionRefreshFlag)
                {
                    return true;
                }

                return false;
            }
        }

        private readonly object _syncObject = new object();
        /// <summary>
        /// The _last fields record what _lastBitmapSource was drawn for. The int.MinValue width and
        /// height can never match a real size, so the first render and any render after ClearCache
        /// go to the background.
        /// </summary>
        private int _lastWidth = int.MinValue;
        private int _lastHeight = int.MinValue;
        private GraphRange _lastRangeY;
        private GenomicLocation _lastLocation;
        private BitmapSource _lastBitmapSource;
        private Color _lastTrackDataColor1;
        private Color _lastTrackDataColor2;
        private int _lastSelectionRefreshFlag = -1;
        /// <summary>
        /// Raised by RefreshSelection and part of the cache key, so a change in selection forces a
        /// redraw.
        /// </summary>
        private int _selectionRefreshFlag;
        /// <summary>
        /// The newest requested render; it is null after RefreshSelection or ClearCache.
        /// </summary>
        private LoadTrackRequest _loadRequest;

        public override WGVTrackType TrackType => WGVTrackType.Segment;
        
        public List<WGVSegment> Segments { get; }

        public IList<ITableVM> Tables { get; }
        
        
        public WGVTrackVM_Segment(string trackName, WGVSampleVM sample, WGVDataTypeVM dataType, ViewProperty<WGVColorMode> colorMode, ViewProperty<WGVSortMode> sortMode, IWGVChromosomeCollection chromosomes,
            Action<object, GenomicLocation> onTrackRegionSelected, Action<object, WGVSegment> onTrackItemSelected, IEnumerable<ITableVM> tables)
            : base(trackName, sample, dataType, colorMode, sortMode, onTrackRegionSelected, onTrackItemSelected)
        {
            Segments = new List<WGVSegment>();
            _chromosomes = chromosomes;
            Tables = new List<ITableVM>(tables);
        }

        public override Color TrackDataColor1
        {
            get
            {
                if (TrackDataType == null)
                {
                    return Colors.Black;
                }

                return TrackDataType.DataTypeColor1;
            }
        }

        public override Color TrackDataColor2
        {
            get
            {
                if (TrackDataType == null)
                {
                    return Colors.Black;
                }

                return TrackDataType.DataTypeColor2;
            }
        }

        /// <summary>
        /// Depends on Segments being sorted by WGVLocation, which the first render does. The loop
        /// stops at the first segment that starts past region.Stop. For region 100–200 and segments
        /// starting at 50, 150 and 250, it tests the first two and breaks at 250. Empty input gives
        /// an empty read-only list; otherwise the list returned is a plain List.
        /// </summary>
        public IReadOnlyList<WGVSegment> GetRegionSegments(GenomicLocation region)
        {
            var segments = Segments;
            if (segments == null || segments.Count == 0)
            {
                return new List<WGVSegment>(0).AsReadOnly();
            }

            var result = new List<WGVSegment>();

            foreach (var segment in segments)
            {
                if (segment.WGVLocation.Start > region.Stop)
                {
                    break;
                }

                if (segment.WGVLocation.Overlaps(region))
                {
                    result.Add(segment);
                }
            }

            return result;
        }

        /// <summary>
        /// Renders loadRequest and then keeps rendering the newest request until none newer
        /// differs. On the synchronous path the caller already holds _syncObject and passes a fresh
        /// object as syncObj. Every normal exit clears IsLoading and raises RefreshFlag.
        /// </summary>
        private void GetBitmapSource_Background(LoadTrackRequest loadRequest, object syncObj)
        {
            try
            {
                while (true) //loop to verify if the load request was replaced while this procedure was running, then try to load the last request
                {
                    // An obsolete request is swapped for the current _loadRequest. When none
                    // remains, or it is obsolete too, the routine ends without publishing
                    // anything.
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

                    var initialized = false;
                    lock (syncObj)
                    {
                        initialized = _initialized;
                    }

                    // Runs once, outside the lock: it translates each segment's chromosome
                    // coordinates into genome-wide positions and sorts the segments by them. The
                    // early exits in GetRegionSegments and OnDrawBitmap rely on this order.
                    if (!initialized)
                    {
                        foreach (var segment in Segments)
                        {
                            segment.WGVLocation = _chromosomes.TranslatePosition(segment.Location.Start, segment.Location.Stop, segment.ChrShortname);
                        }

                        Segments.Sort((a, b) => a.WGVLocation.CompareTo(b.WGVLocation));
                        lock (syncObj)
                        {
                            _initialized = true;
                        }
                    }

                    if (loadRequest.Obsoleted)
                    {
                        // Goes back to the top, where the obsolete request is replaced by the
                        // newest one.
                        continue;
                    }

                    var dataTypeColor1 = loadRequest.TrackDataColor1;
                    var dataTypeColor2 = loadRequest.TrackDataColor2;
                    var bitmapSource = _lastBitmapSource;
                    var segmentLocations = new List<SelectableItemInfo<WGVSegment>>();
                    // The DirectBitmap is disposed when this block ends, including by continue;
                    // the frozen BitmapSource made from it is what gets kept.
                    using (var bitmap = new DirectBitmap(loadRequest.Width, loadRequest.Height))
                    {
                        if (loadRequest.Obsoleted)
                        {
                            continue;
                        }

                        var color1 = dataTypeColor1.ToDrawingColor().ToArgb();
                        var color2 = dataTypeColor2.ToDrawingColor().ToArgb();
                        var heightWithoutMargins = loadRequest.Height - GraphConstants.WGV_Segment_Track_Top_Margin - GraphConstants.WGV_Segment_Track_Bottom_Margin;
                        // Bars are drawn only when the height leaves room inside both margins;
                        // otherwise the bitmap stays blank. For example, with margins that add up
                        // to 20, a height of 100 and RangeY 0 to 4, the scale is 80 / 4 = 20
                        // pixels per unit.
                        if (loadRequest.Height > GraphConstants.WGV_Segment_Track_Top_Margin + GraphConstants.WGV_Segment_Track_Bottom_Margin)
                        {
                            var yScaleWithoutMargins = heightWithoutMargins / (loadRequest.RangeY.Max - loadRequest.RangeY.Min);
                            // A scale that is not positive, such as when Max is below Min, leaves
                            // the bitmap blank.
                            if (yScaleWithoutMargins > 0)
                            {
                                OnDrawBitmap(bitmap, loadRequest.Location, loadRequest.Width, loadRequest.Height,
                                    loadRequest.RangeY, yScaleWithoutMargins, loadRequest.XScale, color1, color2,
                                    GraphConstants.WGV_Segment_Track_Top_Margin, GraphConstants.WGV_Segment_Track_Bottom_Margin,
                                    GraphConstants.WGV_Segment_Height, segmentLocations);
                            }
                        }

                        if (loadRequest.Obsoleted)
                        {
                            continue;
                        }
                        
                        bitmapSource = bitmap.ToBitmapSource();
                        // Freezing lets the bitmap, built on a worker thread, be used on the UI
                        // thread.
                        bitmapSource.Freeze();
                    }

                    // The bitmap, its cache key and the hit areas are published together under the
                    // lock, so a reader never sees a bitmap paired with the key or hit areas of
                    // another render.
                    lock (syncObj)
                    {
                        _lastRangeY = loadRequest.RangeY;
                        _lastWidth = loadRequest.Width;
                        _lastHeight = loadRequest.Height;
                        _lastLocation = loadRequest.Location;
                        _lastTrackDataColor1 = loadRequest.TrackDataColor1;
                        _lastTrackDataColor2 = loadRequest.TrackDataColor2;
                        _lastBitmapSource = bitmapSource;
                        _lastSelectionRefreshFlag = loadRequest.SelectionRefreshFlag;

                        ItemLocations.Clear();
                        ItemLocations.AddRange(segmentLocations);

                        var loadLastRequest = false;
                        // When the current request differs from the one just drawn, the loop
                        // renders it next, skipping any requests in between.
                        if (_loadRequest != null)
                        {
                            //loads the last request to see if it has changed, skipping some possible intermediary request resolution
                            if (loadRequest.Obsoleted || loadRequest.HasChanged(_loadRequest))
                            {
                                loadLastRequest = true;
                                loadRequest = _loadRequest;
                            }
                        }

                        if (!loadLastRequest)
                        {
                            IsLoading = false;
                            RefreshFlag++;
                            break; //finish the thread routine
                        }
                    } //try to load the last request
                } //loop to verify if the load request was replaced while this procedure was running, then try to load the last request
            }
            catch
            {
                // Cleared on exceptions too, so later calls can start a new load. Other exits
                // clear it under the lock that found no newer request.
                IsLoading = false;
                throw;
            }
        }
        
        /// <summary>
        /// Never waits for a background render: it returns the previous bitmap (null before the
        /// first one) and relies on RefreshFlag being raised when the render finishes, so the
        /// caller asks again. The labels output is always null.
        /// </summary>
        public override BitmapSource GetBitmapSource(int width, int height, GenomicLocation location, GraphRange rangeY, double xScale, double yScale, out WGVTrackItemLabelList labels)
        {
            labels = null;
            var color1 = TrackDataColor1;
            var color2 = TrackDataColor2;
            lock (_syncObject)
            {
                // Cache hit: the bitmap was drawn for exactly these parameters and this selection
                // state.
                if (_lastBitmapSource != null && _lastRangeY == rangeY && _lastWidth == width && _lastHeight == height && _lastLocation == location &&
                    _lastTrackDataColor1 == TrackDataColor1 && _lastTrackDataColor2 == TrackDataColor2 && _lastSelectionRefreshFlag == _selectionRefreshFlag)
                {
                    return _lastBitmapSource;
                }

                // The old hit areas no longer match what is about to be drawn.
                ItemLocations.Clear();

                var request = new LoadTrackRequest(width, height, location, rangeY, xScale, yScale, color1, color2, _selectionRefreshFlag);
                // An identical repeat request keeps the existing object, so a render already
                // running for it is not marked obsolete.
                if (_loadRequest == null || _loadRequest.HasChanged(request))
                {
                    if (_loadRequest != null)
                    {
                        _loadRequest.Obsoleted = true;
                    }

                    _loadRequest = request;
                }

                // Renders in the background on first use, for more than 1,000,000 segments, or
                // when the size differs from the last finished render. For example, panning an
                // initialized track of 5,000 segments at the same size draws on the calling
                // thread.
                var loadInBackground = !_initialized || Segments.Count > 1000000 || _lastWidth != width || _lastHeight != height;

                // While a background render runs, no new one starts; its loop picks up the
                // _loadRequest set above.
                if (!IsLoading)
                {
                    if (loadInBackground)
                    {
                        IsLoading = true;

                        Task.Run(() => GetBitmapSource_Background(_loadRequest, _syncObject));
                    }
                    else
                    {
                        // Runs inside the lock and finishes before the return, so the bitmap
                        // returned below is the new one.
                        GetBitmapSource_Background(_loadRequest, new object());
                    }
                }

                return _lastBitmapSource;
            }
        }

        /// <summary>
        /// Walks the sorted segments and draws those that overlap location. It skips segments that
        /// do not overlap but start at or before location.Stop plus 1000, and stops at the first
        /// one that starts beyond that. Values are clamped to RangeY, and each bar is centred on
        /// its value's y position. Outlines for selected segments are drawn after all bars so they
        /// stay on top.
        /// </summary>
        protected virtual void OnDrawBitmap(DirectBitmap bitmap, GenomicLocation location, int width, int height, GraphRange rangeY, double yScale,
            double xScale, int color1, int color2, int topMargin, int bottomMargin, int segmentHeight, IList<SelectableItemInfo<WGVSegment>> segmentLocations)
        {
            var startPos = location.Start;
            var maxY = rangeY.Max;
            var minY = rangeY.Min;
            var stopPos = location.Stop + 1000;

            var halfSegmentHeight = segmentHeight / 2;

            var selectedSegments = new List<Tuple<int, int, int, int>>();

            foreach (var segment in Segments)
            {
                if (!location.Overlaps(segment.WGVLocation))
                {
                    if (segment.WGVLocation.Start <= stopPos)
                    {
                        continue;
                    }

                    break;
                }

                double value = segment.Value;

                if (value > maxY)
                {
                    value = maxY;
                }
                else if (value < minY)
                {
                    value = minY;
                }

                // Example: maxY 4, value 2, yScale 20, topMargin 10 and segmentHeight 6 give (4 −
                // 2) × 20 + 10 − 3 = 47, so the bar covers rows 47 to 53.
                var y1 = Utils.FastRound((maxY - value) * yScale) + topMargin - halfSegmentHeight;
                if (y1 < 0)
                {
                    y1 = 0;
                }

                // Moves the bar up so its bottom edge stays above the last row.
                if (y1 + segmentHeight > height - 1)
                {
                    y1 = height - 1 - segmentHeight;
                }

                var y2 = y1 + segmentHeight;

                // Example: startPos 1000, a segment at 1500–2500 and xScale 0.01 give x1 = 5 and
                // x2 = 15.
                var x1 = FastRound((segment.WGVLocation.Start - startPos) * xScale);
                var x2 = FastRound((segment.WGVLocation.Stop - startPos) * xScale);

                DrawSegment(bitmap, segment, x1, x2, y1, y2, color1, color2, segmentLocations);

                if (segment.SegmentRow.IsSelected)
                {
                    selectedSegments.Add(new Tuple<int, int, int, int>(x1, y1, x2, y2));
                }
            }

            // Each selected bar gets two nested purple rectangles. The outer one is 4 px wider on
            // each side; the inner one is 3 px wider and 1 px shorter at top and bottom.
            var purple = System.Drawing.Color.Purple.ToArgb();
            foreach (var selectedSegment in selectedSegments)
            {
                bitmap.DrawRectangle(selectedSegment.Item1 - 4, selectedSegment.Item2, selectedSegment.Item3 + 4, selectedSegment.Item4, purple);
                bitmap.DrawRectangle(selectedSegment.Item1 - 3, selectedSegment.Item2 + 1, selectedSegment.Item3 + 3, selectedSegment.Item4 - 1, purple);   
            }
        }

        /// <summary>
        /// Fills the bar in color2 when the segment's UseColor2 flag is set, otherwise in color1,
        /// and records the bar as its hit area. Subclasses override this to draw other shapes.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        protected virtual void DrawSegment(DirectBitmap bitmap, WGVSegment segment, int x1, int x2, int y1, int y2, int color1, int color2, IList<SelectableItemInfo<WGVSegment>> segmentLocations)
        {
            var color = segment.UseColor2 ? color2 : color1;
            bitmap.FillRectangle(x1, y1, x2, y2, color);
            segmentLocations.Add(new SelectableItemInfo<WGVSegment>(x1, x2, y1, y2, segment));
        }

        /// <summary>
        /// Rounds half away from zero: 2.5 gives 3, −2.5 gives −3 and 1.4 gives 1.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        protected static int FastRound(double value)
        {
            if (value >= 0)
            {
                return (int) (value + 0.5);
            }
            
            return (int) (value - 0.5);
        }

        /// <summary>
        /// Raising the flag makes the next GetBitmapSource miss the cache. The pending request is
        /// marked obsolete and dropped, and RefreshFlag asks the view to draw again.
        /// </summary>
        public void RefreshSelection()
        {
            lock (_syncObject)
            {
                _selectionRefreshFlag++;
                if (_loadRequest != null)
                {
                    _loadRequest.Obsoleted = true;
                    _loadRequest = null;
                }
                RefreshFlag++;
            }
        }
        
        /// <summary>
        /// Resets the cache key to values that never match, so the next request misses the cache
        /// and renders in the background. Any render in progress is marked obsolete so it stops at
        /// its next check.
        /// </summary>
        public override void ClearCache()
        {
            lock (_syncObject)
            {
                _lastRangeY = default(GraphRange);
                _lastWidth = int.MinValue;
                _lastHeight = int.MinValue;
                _lastTrackDataColor1 = default(Color);
                _lastTrackDataColor2 = default(Color);
                _lastLocation = default(GenomicLocation);
                _lastBitmapSource = null;
                _lastSelectionRefreshFlag = -1;
                ItemLocations.Clear();
                if(_loadRequest != null)
                {
                    _loadRequest.Obsoleted = true;
                    _loadRequest = null;
                }
            }
        }

        /// <summary>
        /// With no segments, both outputs are NaN and the result is false. Otherwise it scans every
        /// value; for values −1.5, 0.3 and 2 it gives min −1.5 and max 2.
        /// </summary>
        public override bool GetMinAndMax(out double min, out double max)
        {
            if (Segments.Count == 0)
            {
                min = double.NaN;
                max = double.NaN;
                return false;
            }

            min = float.MaxValue;
            max = float.MinValue;

            foreach (var segment in Segments)
            {
                UpdateMinMax(segment.Value, ref min, ref max);
                UpdateMinMax(segment.Value, ref min, ref max);
            }

            return true;
        }

        private static void UpdateMinMax(float v, ref double min, ref double max)
        {
            if (v < min)
            {
                min = v;
            }

            if (v > max)
            {
                max = v;
            }
        }

        /// <summary>
        /// Selection state is kept on the segment's table row, not on the track.
        /// </summary>
        public override bool IsItemSelected(WGVSegment item)
        {
            return item.SegmentRow.IsSelected;
        }

        /// <summary>
        /// Clears the selection in each attached table's collection.
        /// </summary>
        public override void ClearSelection()
        {
            if (Tables == null)
            {
                return;
            }

            foreach (var table in Tables)
            {
                table.Collection.ClearSelection();
            }
        }
        
        /// <summary>
        /// Gives one name–value pair for each current column of the segment's table, in column
        /// order, and skips columns that have no value for the segment's row.
        /// </summary>
        protected override List<Tuple<string, string>> OnGetToolTipInfos(WGVSegment item)
        {
            var infos = new List<Tuple<string, string>>(item.Table.CurrentColumns.Count());
            foreach (var column in item.Table.CurrentColumns)
            {
                if (!column.GetStringValueRetriever().TryGetValue(item.SegmentRow, out var text)) continue;
                
                infos.Add(new Tuple<string, string>(column.ColumnName, text));
            }

            return infos;
        }

        /// <summary>
        /// Returns the span from the smallest start to the largest stop among the selected
        /// segments; selections at 100–200 and 500–600 give 100–600. With nothing selected,
        /// minStart stays at long.MaxValue and the result is null.
        /// </summary>
        public override GenomicLocation? GetSelectedItemsLocation()
        {
            var segments = Segments;
            if (segments == null || segments.Count == 0)
            {
                return null;
            }

            var minStart = long.MaxValue;
            var maxStop = long.MinValue;

            foreach (var segment in segments)
            {
                if (segment.SegmentRow.IsSelected)
                {
                    if (segment.WGVLocation.Start < minStart)
                    {
                        minStart = segment.WGVLocation.Start;
                    }

                    if (segment.WGVLocation.Stop > maxStop)
                    {
                        maxStop = segment.WGVLocation.Stop;
                    }
                }
            }
            
            if (minStart < maxStop)
            {
                return new GenomicLocation(minStart, maxStop);
            }

            return null;
        }
    }
}
