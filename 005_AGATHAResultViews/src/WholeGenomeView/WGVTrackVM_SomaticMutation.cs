/*
 * Draws the segment track as circular markers instead of bars. Each segment's value picks a
 * mutation-call category, which sets the marker's colour and radius. The marker's bounding square
 * becomes its hit area. Loading, caching, selection outlines and tooltips come from the base
 * class.
 */
using System;
using System.Collections.Generic;
using AGATHA_ResultViews.Table;
using AGATHA_ResultViews.WholeGenomeView.Lib;
using AGATHA_ResultViews.WholeGenomeView.Lib.Graph;
using AGATHA_ResultViews.WholeGenomeView.SomaticMutation;
using AGATHA_Resources;

namespace AGATHA_ResultViews.WholeGenomeView
{
    public class WGVTrackVM_SomaticMutation : WGVTrackVM_Segment
    {
        public WGVTrackVM_SomaticMutation(string trackName, WGVSampleVM sample, WGVDataTypeVM dataType, ViewProperty<WGVColorMode> colorMode, ViewProperty<WGVSortMode> sortMode, IWGVChromosomeCollection chromosomes,
            Action<object, GenomicLocation> onTrackRegionSelected, Action<object, WGVSegment> onTrackItemSelected, IEnumerable<ITableVM> tables)
            : base(trackName, sample, dataType, colorMode, sortMode, chromosomes, onTrackRegionSelected, onTrackItemSelected, tables)
        {
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        protected override void DrawSegment(DirectBitmap bitmap, WGVSegment segment, int x1, int x2, int y1, int y2, int color1, int color2, IList<SelectableItemInfo<WGVSegment>> segmentLocations)
        {
            // The centre of the bar the base class worked out, using integer division: x1 10 and
            // x2 15 give 12.
            var midx = ((x2 - x1) / 2) + x1;
            var midy = ((y2 - y1) / 2) + y1;

            var mutCall = GetMutCallByValue(segment.Value);
            bitmap.FillEllipseCentered(midx, midy, mutCall.Radius, mutCall.Radius, mutCall.ColorInt);
            segmentLocations.Add(new SelectableItemInfo<WGVSegment>(midx - mutCall.Radius, midx + mutCall.Radius, midy - mutCall.Radius, midy + mutCall.Radius, segment));
        }

        /// <summary>
        /// The categories are tested in order: Undetected, LowerConfidence, then HighConfidence.
        /// Because float.Epsilon is the smallest positive float, a difference below it is zero, so
        /// each test is exact equality. Any other value maps to Other.
        /// </summary>
        public static MutCall GetMutCallByValue(float value)
        {
            if (Math.Abs(value - WGVConstants.MutCalls.Undetected.Value) < float.Epsilon)
            {
                return WGVConstants.MutCalls.Undetected;
            }

            if (Math.Abs(value - WGVConstants.MutCalls.LowerConfidence.Value) < float.Epsilon)
            {
                return WGVConstants.MutCalls.LowerConfidence;
            }

            if (Math.Abs(value - WGVConstants.MutCalls.HighConfidence.Value) < float.Epsilon)
            {
                return WGVConstants.MutCalls.HighConfidence;
            }

            return WGVConstants.MutCalls.Other;
        }
    }
}
