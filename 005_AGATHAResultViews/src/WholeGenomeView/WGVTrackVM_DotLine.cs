/*
 * Draws the sample as a polyline instead of dots, joining consecutive visible markers that have
 * values on the same chromosome with lines in that chromosome's color. After the visible markers,
 * it asks the marker collection for the nearest markers outside the view on each side and joins
 * them to the first and last drawn ones. When nothing visible was drawn, it joins the two outside
 * neighbours instead, so the lines reach the view edges.
 */
using System.Collections.Generic;
using AGATHA_ResultViews.WholeGenomeView.Lib;
using AGATHA_ResultViews.WholeGenomeView.Lib.Graph;
using AGATHA_ResultViews.WholeGenomeView.Lib.Other;
using AGATHA_Resources;

namespace AGATHA_ResultViews.WholeGenomeView
{
    /// <summary>
    /// Reuses all the caching and background loading of WGVTrackVM_Dot; only TrackType and the
    /// drawing differ.
    /// </summary>
    public class WGVTrackVM_DotLine : WGVTrackVM_Dot
    {
        public WGVTrackVM_DotLine(
            string trackName, WGVSampleVM sample, float[] sampleData,
            IWGVChromosomeCollection chromosomes, WGVDataTypeVM_Probeset dataType,
            WGVMarkerCollection markerCollection,
            ViewProperty<WGVColorMode> colorMode, ViewProperty<WGVSortMode> sortMode)
            : base(trackName, sample, sampleData, chromosomes, dataType, markerCollection, colorMode, sortMode)
        {
        }

        public override WGVTrackType TrackType => WGVTrackType.DotLine;

        protected override void OnDrawBitmap(DirectBitmap bitmap, GenomicLocation location, int width, int height, double xScale,
            short[] sampleY, WGVMarkerCollection markerCollection, IEnumerable<WGVMarkerPosition> visibleMarkers,
            int color1, int color2, int closestNonVisibleLeftIndex, int closestNonVisibleRightIndex)
        {
            var wgv_start = location.Start;

            // lastX −1 means there is no previous point to connect from; it is reset at each
            // chromosome change so no line crosses chromosomes.
            var lastX = -1;
            var lastY = -1;

            WGVMarkerPosition? firstVisibleMarker = null;
            WGVMarkerPosition? lastVisibleMarker = null;

            var color = color1;
            var prevChrShortname = string.Empty;

            foreach (var markerPosition in visibleMarkers)
            {
                // NaN markers are skipped without resetting lastX, so the line bridges over them
                // to the next value on the same chromosome.
                var sy = sampleY[markerPosition.MarkerIndex];
                if (sy == -1)
                    continue;

                var chrShortname = markerPosition.ChrShortname;
                if (prevChrShortname != chrShortname)
                {
                    prevChrShortname = chrShortname;

                    var wgvChromosome = _chromosomes.GetChromosome(prevChrShortname);
                    color = wgvChromosome == null || wgvChromosome.IsPrimaryColor ? color1 : color2;
                    lastX = -1;
                }

                // The first and last drawn markers anchor the edge lines drawn after the loop.
                if (!firstVisibleMarker.HasValue)
                    firstVisibleMarker = markerPosition;

                var x = FastRound((markerPosition.Position - wgv_start) * xScale);
                if (lastX != -1)
                    bitmap.DrawLine(lastX, lastY, x, sy, color);

                lastX = x;
                lastY = sy;

                lastVisibleMarker = markerPosition;
            }

            // Edge lines need the index range of the visible slice, which is available only when
            // the markers come as an ArrayEnumerable.
            if (visibleMarkers is ArrayEnumerable<WGVMarkerPosition> arrayEnumerable)
            {
                // Searches from just before the slice (flag true) and just after it (flag false);
                // a null result means no line is drawn on that side.
                var firstMarker = markerCollection.GetNextAvailableMarker(arrayEnumerable.StartIndex - 1, true, sampleY);
                var lastMarker = markerCollection.GetNextAvailableMarker(arrayEnumerable.EndIndex + 1, false, sampleY);

                if (firstMarker.HasValue && firstVisibleMarker.HasValue)
                    DrawLineBetweenMarkers(bitmap, firstMarker.Value, firstVisibleMarker.Value, sampleY, wgv_start, xScale, color1, color2);

                if (lastMarker.HasValue && lastVisibleMarker.HasValue)
                    DrawLineBetweenMarkers(bitmap, lastVisibleMarker.Value, lastMarker.Value, sampleY, wgv_start, xScale, color1, color2);
            }
            
            // When nothing was drawn, the view may lie between two markers, so one line is drawn
            // across it between the closest markers on each side, but only when both exist (−1
            // means none).
            if (!firstVisibleMarker.HasValue && !lastVisibleMarker.HasValue)
            {
                if (closestNonVisibleLeftIndex != -1 && closestNonVisibleRightIndex != -1)
                {
                    var firstMarker = markerCollection.GetNextAvailableMarker(closestNonVisibleLeftIndex, true, sampleY);
                    var lastMarker = markerCollection.GetNextAvailableMarker(closestNonVisibleRightIndex, false, sampleY);
                    if (firstMarker.HasValue & lastMarker.HasValue)
                        DrawLineBetweenMarkers(bitmap, firstMarker.Value, lastMarker.Value, sampleY, wgv_start, xScale, color1, color2);
                }
            }
        }

        /// <summary>
        /// Joins two markers only if both have values and lie on the same known chromosome, using
        /// that chromosome's dot color.
        /// </summary>
        private void DrawLineBetweenMarkers(
            DirectBitmap bitmap, WGVMarkerPosition marker1, WGVMarkerPosition marker2, short[] sampleY,
            long wgv_start, double xScale,
            int color1, int color2)
        {
            var sy1 = sampleY[marker1.MarkerIndex];
            var sy2 = sampleY[marker2.MarkerIndex];
            var chrShortname1 = marker1.ChrShortname;
            var chrShortname2 = marker2.ChrShortname;

            if (sy1 == -1 || sy2 == -1)
                return;
            if (chrShortname1 != chrShortname2)
                return;

            var wcvChr = this._chromosomes.GetChromosome(chrShortname1);
            if (wcvChr == null)
                return;

            var x1 = FastRound((marker1.Position - wgv_start) * xScale);
            var x2 = FastRound((marker2.Position - wgv_start) * xScale);
            bitmap.DrawLine(x1, sy1, x2, sy2, wcvChr.IsPrimaryColor ? color1 : color2);
        }
    }
}
