/*
 * Renders a sample's values as a dot-plot bitmap for a whole-genome view track and caches the
 * result. GetBitmapSource returns the last finished bitmap when nothing has changed. Otherwise it
 * records a LoadTrackRequest in _loadRequest, marks any differing earlier request obsolete, and
 * runs GetBitmapSource_Background either on a worker task or inline. That loop fetches the visible
 * markers, turns values into pixel rows through GetSampleY and its cache, draws with OnDrawBitmap,
 * and stores the bitmap with the parameters that produced it under _syncObject. Obsolete checks
 * between steps let a newer request take over, and RefreshFlag is raised whenever a caller should
 * ask again.
 */
using System.Runtime.CompilerServices;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using AGATHA_ResultViews.WholeGenomeView.Lib;
using AGATHA_ResultViews.WholeGenomeView.Lib.Graph;
using AGATHA_ResultViews.WholeGenomeView.Lib.Other;
using System.Threading.Tasks;
using AGATHA_ResultViews.Graph;
using AGATHA_Resources;

namespace AGATHA_ResultViews.WholeGenomeView
{
    /// <summary>
    /// Dot track that draws one dot per marker with a value, in its chromosome's primary or
    /// alternate color; subclasses replace only the drawing by overriding OnDrawBitmap.
    /// </summary>
    public class WGVTrackVM_Dot : WGVTrackVM
    {
        /// <summary>
        /// Chromosome lookup used to pick dot colors and, in GetBitmapSource, to get the
        /// full-genome location length.
        /// </summary>
        protected readonly IWGVChromosomeCollection _chromosomes;

        /// <summary>
        /// Raw values indexed by marker index; NaN marks a missing value, which is skipped both
        /// when finding the range and when drawing.
        /// </summary>
        private readonly float[] _sampleData;

        /// <summary>
        /// Minimum and maximum of the non-NaN values, computed once on the first GetSampleY that
        /// misses its cache; it stays null if every value is NaN, and ClearCache does not reset it.
        /// </summary>
        private GraphRange? _minMax;

        private readonly WGVDataTypeVM_Probeset _probesetDataType;

        /// <summary>
        /// Marker positions; while this is null the background render returns without drawing.
        /// </summary>
        private WGVMarkerCollection _markerCollection;

        //------------------------------------------------------------

        public override WGVTrackType TrackType => WGVTrackType.Dot;

        public WGVTrackVM_Dot(
            string trackName, WGVSampleVM sample, float[] sampleData,
            IWGVChromosomeCollection chromosomes, WGVDataTypeVM_Probeset dataType,
            WGVMarkerCollection markerCollection,
            ViewProperty<WGVColorMode> colorMode, ViewProperty<WGVSortMode> sortMode)
            : base(trackName, sample, dataType, colorMode, sortMode)
        {
            _sampleData = sampleData;
            _chromosomes = chromosomes;
            _probesetDataType = dataType;

            _markerCollection = markerCollection;
        }

        //------------------------------------------------------------

        private readonly object _syncObject = new object();

        /// <summary>
        /// Parameters of the bitmap in _lastBitmapSource; GetBitmapSource returns that bitmap
        /// unchanged only when every one of them matches the call.
        /// </summary>
        private GraphRange _lastRangeY;
        /// <summary>
        /// int.MinValue never equals a real size, so the first call can never match the cache.
        /// </summary>
        private int _lastWidth = int.MinValue;
        private int _lastHeight = int.MinValue;
        private GenomicLocation _lastLocation;
        private BitmapSource _lastBitmapSource;
        private Color _lastTrackDataColor;

        /// <summary>
        /// Most recent request from GetBitmapSource; a running background loop compares its own
        /// request against this one to decide whether to keep drawing.
        /// </summary>
        private LoadTrackRequest _loadRequest;

        //------------------------------------------------------------

        private class LoadTrackRequest : IDisposable
        {
            /// <summary>
            /// Snapshot of one call's drawing parameters, handed to the background loop so it never
            /// reads the caller's changing state.
            /// </summary>
            public readonly int Width;
            public readonly int Height;
            public readonly GenomicLocation Location;
            public readonly GraphRange RangeY;
            public readonly double XScale;
            public readonly double YScale;
            public Color TrackDataColor;

            /// <summary>
            /// Set by the calling thread through MarkAsObsolete and polled by the background thread
            /// between steps, hence volatile; once true, this request's result is no longer wanted.
            /// </summary>
            public volatile bool Obsoleted = false;
            public readonly CancellationToken CancelToken;

            public LoadTrackRequest(
                int width, int height, GenomicLocation location,
                GraphRange rangeY,
                double xScale, double yScale,
                Color trackDataColor)
            {
                Width = width;
                Height = height;
                Location = location;
                RangeY = rangeY;
                XScale = xScale;
                YScale = yScale;
                TrackDataColor = trackDataColor;

                CancelToken = CancellationToken.None;
            }

            public void MarkAsObsolete() => Obsoleted = true;

            /// <summary>
            /// True if any of the seven parameters differ; GetBitmapSource replaces _loadRequest
            /// only on a change, so repeated identical calls keep the running request alive.
            /// </summary>
            public bool HasChanged(LoadTrackRequest other)
            {
                if (Width != other.Width ||
                    Height != other.Height ||
                    Location != other.Location ||
                    RangeY != other.RangeY ||
                    XScale != other.XScale ||
                    YScale != other.YScale ||
                    TrackDataColor != other.TrackDataColor)
                    return true;
                return false;
            }

            public void Dispose()
            {
            }
        }

        /// <summary>
        /// Called when the running request became obsolete. Takes over a newer pending request if
        /// there is one; otherwise raises RefreshFlag so the caller can ask again.
        /// </summary>
        private bool TakeOverPendingRequest(ref LoadTrackRequest loadRequest, object syncObj)
        {
            lock (syncObj)
            {
                // Compared by reference: a different object in _loadRequest means GetBitmapSource
                // registered a newer request after this one.
                if (_loadRequest != null && _loadRequest != loadRequest)
                {
                    loadRequest = _loadRequest;
                    return true;
                }
                RefreshFlag++;
                return false;
            }
        }

        private void GetBitmapSource_Background(LoadTrackRequest loadRequest, object syncObj)
        {
            try
            {
                while (true)
                {
                    // Compared against the last published bitmap and recomputed on every pass, so
                    // a request taken over through continue gets fresh flags.
                    var needToUpdateWidth = _lastWidth != loadRequest.Width;
                    var needToUpdateHeight = _lastHeight != loadRequest.Height;
                    var needToUpdateRangeY = _lastRangeY != loadRequest.RangeY;
                    var needToUpdateLocation = _lastLocation != loadRequest.Location;
                    var needToUpdateColor = _lastTrackDataColor != loadRequest.TrackDataColor;

                    // Every Obsoleted check in this loop follows the same rule: switch to a newer
                    // pending request and restart, or stop.
                    if (loadRequest.Obsoleted)
                    {
                        if (TakeOverPendingRequest(ref loadRequest, syncObj))
                            continue;
                        return;
                    }

                    // Read once into a local so the rest of this pass uses one reference even if
                    // the field changes.
                    var markerCollection = _markerCollection;
                    if (loadRequest.Obsoleted || markerCollection == null)
                    {
                        if (loadRequest.Obsoleted && TakeOverPendingRequest(ref loadRequest, syncObj))
                            continue;
                        return;
                    }

                    // The out indices give the nearest markers outside the location on each side;
                    // only the left and right ones are passed on to OnDrawBitmap.
                    var visibleMarkers = markerCollection.GetSortedVisibleMarkers(
                        loadRequest.Location, out int iFirst, out int iLast,
                        out int closestNonVisibleLeftIndex, out int closestNonVisibleRightIndex, out int borderMarkerIndex);
                    if (loadRequest.Obsoleted)
                    {
                        if (TakeOverPendingRequest(ref loadRequest, syncObj))
                            continue;
                        return;
                    }

                    // Null means either no data, or GetSampleY changed the auto-scale range and
                    // marked this request obsolete; in that case the loop takes over a newer
                    // request or raises RefreshFlag so the caller retries with the new range.
                    var sampleY = GetSampleY(loadRequest.Height, loadRequest.RangeY, loadRequest.YScale, loadRequest);
                    if (sampleY == null || loadRequest.Obsoleted)
                    {
                        if (loadRequest.Obsoleted && TakeOverPendingRequest(ref loadRequest, syncObj))
                            continue;
                        return;
                    }

                    BitmapSource bitmapSource = _lastBitmapSource;
                    // Redraws only when size, range, location or color differs from the last
                    // bitmap, or there is none yet; otherwise the previous bitmap is published
                    // again below.
                    if (needToUpdateWidth || needToUpdateHeight || needToUpdateRangeY || needToUpdateLocation || needToUpdateColor || bitmapSource == null)
                    {
                        using (var dotBitmap = new DirectBitmap(loadRequest.Width, loadRequest.Height))
                        {
                            if (loadRequest.Obsoleted)
                            {
                                if (TakeOverPendingRequest(ref loadRequest, syncObj))
                                    continue;
                                return;
                            }

                            // color1 is the track color; color2 is the same color alpha-blended at
                            // 0.6, used for chromosomes not drawn in the primary color.
                            var color1 = loadRequest.TrackDataColor.ToDrawingColor().ToArgb();
                            var color2 = loadRequest.TrackDataColor.GetAlphaBlendedColor(0.6).ToDrawingColor().ToArgb();
                            OnDrawBitmap(
                                dotBitmap, loadRequest.Location, loadRequest.Width, loadRequest.Height, loadRequest.XScale, sampleY,
                                markerCollection, visibleMarkers, color1, color2, closestNonVisibleLeftIndex, closestNonVisibleRightIndex);
                            if (loadRequest.Obsoleted)
                            {
                                if (TakeOverPendingRequest(ref loadRequest, syncObj))
                                    continue;
                                return;
                            }

                            // Freezing makes the bitmap read-only, so WPF lets other threads,
                            // including the UI thread, use it even though it may have been built
                            // on a worker thread.
                            bitmapSource = dotBitmap.ToBitmapSource();
                            bitmapSource.Freeze();
                        }
                    }

                    // Publishes the bitmap and its parameters together under the lock, so
                    // GetBitmapSource never pairs a bitmap with another request's parameters.
                    lock (syncObj)
                    {
                        _lastRangeY = loadRequest.RangeY;
                        _lastWidth = loadRequest.Width;
                        _lastHeight = loadRequest.Height;
                        _lastLocation = loadRequest.Location;
                        _lastTrackDataColor = loadRequest.TrackDataColor;
                        _lastBitmapSource = bitmapSource;

                        //in case there is other update information
                        var needToRecheck = false;
                        // If GetBitmapSource registered a different request while this one was
                        // drawing, or this one was marked obsolete, the loop runs again with the
                        // current _loadRequest instead of returning.
                        if (_loadRequest != null)
                        {
                            if (loadRequest.Obsoleted || loadRequest.HasChanged(_loadRequest))
                            {
                                needToRecheck = true;

                                //refresh again
                                loadRequest = _loadRequest;
                            }
                        }

                        if (!needToRecheck)
                        {
                            // Raised after publishing, as on the paths that give up, so observers
                            // of RefreshFlag know to fetch again.
                            RefreshFlag++;
                            return;
                        }
                    }
                }
            }
            finally
            {
                // Runs on every exit, including exceptions, so that GetBitmapSource can start a
                // new load.
                IsLoading = false;
            }
        }

        //------------------------------------------------------------

        private class TrackDataCache
        {
            /// <summary>
            /// Pixel rows computed for one height and Y range, reused for as long as both stay the
            /// same.
            /// </summary>
            public readonly int Height;
            public readonly GraphRange RangeY;
            public readonly short[] SampleY;

            public TrackDataCache(int height, GraphRange rangeY, short[] sampleY)
            {
                Height = height;
                RangeY = rangeY;
                SampleY = sampleY;
            }
        }

        private TrackDataCache _sampleDataCache;

        private bool NeedToRecalculateSampleDataCache(int height, GraphRange rangeY)
        {
            if (_sampleDataCache == null || _sampleDataCache.Height != height || _sampleDataCache.RangeY != rangeY)
                return true;
            return false;
        }

        /// <summary>
        /// Maps each value to a pixel row: (rangeY.Max − value) × yScale, rounded half away from
        /// zero, clamped to 0..height−1, and −1 for NaN. For example, with Max 2, yScale 40 and
        /// height 100, value 0.5 gives 60 and value 3 gives −40, clamped to 0.
        /// </summary>
        private short[] GetSampleY(int height, GraphRange rangeY, double yScale, LoadTrackRequest loadRequest)
        {
            if (!NeedToRecalculateSampleDataCache(height, rangeY))
                return _sampleDataCache.SampleY;

            var sampleData = _sampleData;
            if (sampleData == null)
                return null;

            // The first time the data range is computed it feeds the track type's auto-scale,
            // which may change the Y range this request was made with.
            if (!_minMax.HasValue)
            {
                var min = float.MaxValue;
                var max = float.MinValue;

                var hasValue = false;

                for (int i = 0; i < sampleData.Length; i++)
                {
                    var value = sampleData[i];
                    if (float.IsNaN(value))
                        continue;

                    if (value < min)
                        min = value;
                    if (value > max)
                        max = value;
                    hasValue = true;
                }

                if (hasValue)
                {
                    _minMax = new GraphRange(min, max);

                    // Locked on TrackDataType so the auto-scale update, the range check and the
                    // comparison form one step against any other code locking the same object.
                    lock (TrackDataType)
                    {
                        if (TrackDataType.UpdateAutoScaleIfNeeded(_minMax.Value.Min, _minMax.Value.Max))
                        {
                            TrackDataType.CheckAutoScaleRange();

                            // The request's rangeY is now stale and anything drawn with it would
                            // be discarded, so the request is obsoleted and null is returned.
                            if (TrackDataType.RangeY != rangeY)
                            {
                                loadRequest.MarkAsObsolete();
                                return null;
                            }
                        }
                    }
                }
            }

            {
                var rangeYMax = rangeY.Max;

                var sampleY = new short[sampleData.Length];
                for (int i = 0; i < sampleData.Length; i++)
                {
                    var value = sampleData[i];
                    if (float.IsNaN(value))
                    {
                        // −1 cannot clash with a real row, since real rows are clamped to at least
                        // 0; the draw methods skip it.
                        sampleY[i] = -1;
                        continue;
                    }

                    var sy = (rangeYMax - value) * yScale;

                    int roundSy;
                    if (sy >= 0d)
                        roundSy = (int) (sy + 0.5);
                    else
                        roundSy = (int) (sy - 0.5);

                    // Clamping pins values outside the range to the top or bottom row instead of
                    // dropping them.
                    if (roundSy < 0)
                        roundSy = 0;
                    else if (roundSy >= height)
                        roundSy = height - 1;

                    sampleY[i] = (short) roundSy;
                }

                _sampleDataCache = new TrackDataCache(height, rangeY, sampleY);
            }

            return _sampleDataCache.SampleY;
        }
        
        /// <summary>
        /// Called per repaint: returns the cached bitmap when all parameters match; otherwise it
        /// starts a load or reuses a pending one, and returns the previous bitmap, possibly null,
        /// until the new one is published. labels is always null for this track.
        /// </summary>
        public override BitmapSource GetBitmapSource(
            int width, int height, GenomicLocation location,
            GraphRange rangeY,
            double xScale, double yScale,
            out WGVTrackItemLabelList labels)
        {
            labels = null;
            var trackDataColor = this.TrackDataColor1;

            LoadTrackRequest newLoadRequest;
            lock (_syncObject)
            {
                //check previous request
                if (_lastBitmapSource != null && _lastRangeY == rangeY && _lastWidth == width &&
                    _lastHeight == height && _lastLocation == location && _lastTrackDataColor == trackDataColor)
                {
                    return _lastBitmapSource;
                }

                //check loadRequest
                newLoadRequest = new LoadTrackRequest(width, height, location, rangeY, xScale, yScale, trackDataColor);
                // An identical pending request is kept, so a background loop already drawing it is
                // not made obsolete.
                if (_loadRequest == null || _loadRequest.HasChanged(newLoadRequest))
                {
                    if (_loadRequest != null)
                        _loadRequest.MarkAsObsolete();

                    _loadRequest = newLoadRequest;
                }

                //set IsLoading flag
                var needToReload = _markerCollection == null ||
                                   NeedToRecalculateSampleDataCache(height, rangeY) ||
                                   _lastWidth != width ||
                                   _lastBitmapSource == null ||
                                   (_lastLocation != location && !(location.Length < _chromosomes.WGVFullLocation.Length));
                // While a load is running, no new one starts; the running loop picks up
                // _loadRequest when it publishes or finds its request obsolete.
                if (!IsLoading)
                {
                    if (needToReload)
                    {
                        IsLoading = true;
                        Task.Run(() =>
                        {
                            using (newLoadRequest)
                            {
                                GetBitmapSource_Background(newLoadRequest, _syncObject);
                            }
                        });
                    }
                    else
                    {
                        using (newLoadRequest)
                        {
                            // Runs synchronously while _syncObject is still held, so the bitmap it
                            // publishes is the one returned below.
                            GetBitmapSource_Background(newLoadRequest, new object());
                        }
                    }
                }

                // After an inline run this is the new bitmap; with a background load it is the
                // previous one, or null on the first call.
                return _lastBitmapSource;
            }
        }

        /// <summary>
        /// Views spanning fewer bases than this get 2x2-pixel dots; wider views get single-pixel
        /// dots.
        /// </summary>
        private static readonly long BigDotBaseThreshold = 10_000_000L;

        /// <summary>
        /// Draws one dot per visible marker that has a value, at x = (position − location.Start) ×
        /// xScale rounded, and at the marker's precomputed row.
        /// </summary>
        protected virtual void OnDrawBitmap(DirectBitmap bitmap, GenomicLocation location, int width, int height, double xScale, 
            short[] sampleY, WGVMarkerCollection markerCollection, IEnumerable<WGVMarkerPosition> visibleMarkers,
            int color1, int color2, int closestNonVisibleLeftIndex, int closestNonVisibleRightIndex) 
        {
            var wgv_start = location.Start;

            var color = color1;
            var prevChrShortname = string.Empty;

            var prevX = -1;
            var prevY = -1;
            
            if (location.Length < BigDotBaseThreshold)
            {
                //Draw 2x2 pixel
                foreach (var markerPosition in visibleMarkers)
                {
                    var sy = sampleY[markerPosition.MarkerIndex];
                    if (sy == -1)
                        continue;

                    var chrShortname = markerPosition.ChrShortname;
                    // The chromosome is looked up only when it changes between consecutive
                    // markers; an unknown chromosome gets color1.
                    if (prevChrShortname != chrShortname)
                    {
                        prevChrShortname = chrShortname;

                        var wgvChromosome = _chromosomes.GetChromosome(prevChrShortname);
                        color = wgvChromosome == null || wgvChromosome.IsPrimaryColor ? color1 : color2;
                    }

                    var x = FastRound((markerPosition.Position - wgv_start) * xScale);
                    // Skips a marker that lands on the same x and row as the previously drawn dot,
                    // which saves work when many markers share one pixel.
                    if (x != prevX || prevY != sy || prevChrShortname != chrShortname)
                    {
                        prevX = x;
                        prevY = sy;

                        // Boundary-checked because x may fall outside the width, and x + 1 or sy +
                        // 1 can fall past the last column or row.
                        bitmap.SetPixelWithBoundaryCheck(x, sy, color);
                        bitmap.SetPixelWithBoundaryCheck(x + 1, sy, color);
                        bitmap.SetPixelWithBoundaryCheck(x, sy + 1, color);
                        bitmap.SetPixelWithBoundaryCheck(x + 1, sy + 1, color);
                    }
                }
            }
            else
            {
                //Draw 1 pixel dot
                foreach (var markerPosition in visibleMarkers)
                {
                    var sy = sampleY[markerPosition.MarkerIndex];
                    if (sy == -1)
                        continue;

                    var chrShortname = markerPosition.ChrShortname;
                    if (prevChrShortname != chrShortname)
                    {
                        prevChrShortname = chrShortname;

                        var wgvChromosome = _chromosomes.GetChromosome(prevChrShortname);
                        color = wgvChromosome == null || wgvChromosome.IsPrimaryColor ? color1 : color2;
                    }

                    var x = FastRound((markerPosition.Position - wgv_start) * xScale);
                    if (x != prevX || prevY != sy || prevChrShortname != chrShortname)
                    {
                        prevX = x;
                        prevY = sy;

                        // Only x needs checking here, because GetSampleY has already clamped sy to
                        // 0..height−1.
                        if (x >= 0 && x < width)
                        {
                            bitmap.SetPixel(x, sy, color);
                        }
                    }
                }
            }
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        protected static int FastRound(double value)
        {
            // Rounds half away from zero, since the int cast truncates toward zero: 2.5 gives 3,
            // −2.5 gives −3, and −2.4 gives −2.
            if (value >= 0d)
                return (int)(value + 0.5);
            return (int)(value - 0.5);
        }

        //------------------------------------------------------------

        public override void ClearCache()
        {
            // Resets the last-bitmap parameters to values no call matches and drops the row cache,
            // so the next GetBitmapSource redraws; the in-flight request is obsoleted so a running
            // loop stops at its next check.
            lock (_syncObject)
            {
                _lastRangeY = default(GraphRange);
                _lastWidth = int.MinValue;
                _lastHeight = int.MinValue;
                _lastTrackDataColor = default(Color);
                _lastLocation = default(GenomicLocation);
                _lastBitmapSource = null;

                _sampleDataCache = null;

                if (_loadRequest != null)
                {
                    _loadRequest.MarkAsObsolete();
                    _loadRequest = null;
                }
            }
        }

        //------------------------------------------------------------

        public override bool GetMinAndMax(out double min, out double max)
        {
            // _minMax is filled only by GetSampleY, so before the first render, or when every
            // value is NaN, NaN is returned with false.
            if (!_minMax.HasValue)
            {
                min = double.NaN;
                max = double.NaN;
                return false;
            }

            min = _minMax.Value.Min;
            max = _minMax.Value.Max;
            return true;
        }
    }
}
