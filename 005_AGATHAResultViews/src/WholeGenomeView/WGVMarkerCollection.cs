/*
 * Loads marker positions from a probeset table and answers which markers fall inside a requested
 * genomic range. The constructor reads each row once, converts its chromosome position into one
 * view-wide coordinate through the chromosome collection, and keys the marker by its row number.
 * Because of that, the list key, the list index and MarkerIndex are the same integer.
 * GetSortedVisibleMarkers scans the list under a lock and caches its last answer.
 * GetNextAvailableMarker walks the same list to find a marker that has sample data.
 */
using Zensaro.Data.Hdf5;
using AGATHA_ResultViews.WholeGenomeView.Lib;
using AGATHA_ResultViews.WholeGenomeView.Lib.Other;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace AGATHA_ResultViews.WholeGenomeView
{
    public class WGVMarkerCollection
    {
        /// <summary>
        /// Guards the cached fields below, so concurrent GetSortedVisibleMarkers calls read and
        /// write them as one set.
        /// </summary>
        private readonly object _syncObject = new object();

        /// <summary>
        /// Keyed by row number 0..n-1, so lookups by an int index elsewhere act as positional
        /// access. The range scan relies on Position rising along this row order.
        /// </summary>
        private readonly SortedList<long, WGVMarkerPosition> _markerPositions;

        /// <summary>
        /// These fields hold the last GetSortedVisibleMarkers call: the location it was given and
        /// every out value it produced. _lastVisibleMarkers stays null until the first call, which
        /// forces the first computation.
        /// </summary>
        private GenomicLocation _lastRequestedLocation = default(GenomicLocation);
        private int _lastMaxMarkerIndex = 0;
        private int _lastMinMarkerIndex = 0;
        private int _lastVisibleCount = 0;
        private int _lastClosestNonVisibleLeftIndex = 0;
        private int _lastClosestNonVisibleRightIndex = 0;
        private IEnumerable<WGVMarkerPosition>? _lastVisibleMarkers = null;

        /// <summary>
        /// Cancellation is checked after each row and surfaces as OperationCanceledException, so
        /// the collection is never built. Position goes through Convert.ToInt32, so a numeric value
        /// outside the int range throws.
        /// </summary>
        public WGVMarkerCollection(SimpleTable probesetDataTable, IWGVChromosomeCollection chromosomes, CancellationToken cancelToken)
        {
            // Read column indexes
            var probesetIdColumnIndex = probesetDataTable.Columns.IndexOf("probeset_id");
            var chrColIndex = probesetDataTable.Columns.IndexOf("chr");
            var posColIndex = probesetDataTable.Columns.IndexOf("position");

            // Read rows sequentially (so really we are just reading the file sequentially)
            _markerPositions = new SortedList<long, WGVMarkerPosition>(probesetDataTable.Rows.Count);
            int i = -1;
            foreach (var row in probesetDataTable.Rows)
            {
                i++;

                string probesetId = (string)row[probesetIdColumnIndex];
                string chromId = (string)row[chrColIndex];
                int pos = Convert.ToInt32(row[posColIndex]);
                long translatedPosition = chromosomes.TranslatePosition(pos, chromId);

                // The row number is both the key and MarkerIndex; GetNextAvailableMarker later
                // uses MarkerIndex to index sampleY.
                _markerPositions[i] = new WGVMarkerPosition(i, probesetId, translatedPosition, chromId);
                cancelToken.ThrowIfCancellationRequested();
            }
        }

        /// <summary>
        /// Returns the markers whose Position lies in Start..Stop, the smallest and largest
        /// MarkerIndex among them, their count, and the list indexes of the nearest marker left of
        /// Start and right of Stop. A missing neighbour is reported as -1. When no marker is
        /// visible, min and max are -1 as well.
        /// </summary>
        public IEnumerable<WGVMarkerPosition> GetSortedVisibleMarkers(GenomicLocation location,
            out int maxMarkerIndex, out int minMarkerIndex,
            out int visibleCount, out int closestNonVisibleLeftIndex, out int closestNonVisibleRightIndex)
        {
            lock (_syncObject)
            {
                if (_lastRequestedLocation == location && _lastVisibleMarkers != null)
                {
                    // The user hasn't changed location, so we have nothing to do
                    maxMarkerIndex = _lastMaxMarkerIndex;
                    minMarkerIndex = _lastMinMarkerIndex;
                    visibleCount = _lastVisibleCount;
                    closestNonVisibleLeftIndex = _lastClosestNonVisibleLeftIndex;
                    closestNonVisibleRightIndex = _lastClosestNonVisibleRightIndex;
                    return _lastVisibleMarkers;
                }

                int count = _markerPositions.Count;
                IEnumerable<WGVMarkerPosition> visibleMarkers;

                // Only the first and last entries are compared. In this branch maxMarkerIndex is
                // count - 1, the last index, matching the scan branch, which reports the actual
                // largest index.
                if (count > 0 && location.Start <= _markerPositions[0].Position && location.Stop >= _markerPositions[count - 1].Position)
                {
                    // All markers are visible: there is no need for binary search or LINQ queries
                    maxMarkerIndex = count - 1;
                    minMarkerIndex = 0;
                    visibleMarkers = _markerPositions.Values;
                    visibleCount = count;
                    closestNonVisibleLeftIndex = -1;
                    closestNonVisibleRightIndex = -1;
                }
                else
                {
                    // Not all markers are visible: we need to look for the visible ones
                    maxMarkerIndex = Int32.MinValue;
                    minMarkerIndex = Int32.MaxValue;
                    int lo = Int32.MaxValue; // Lower index of visible markers in _markerPositions
                    int hi = Int32.MinValue; // Upper index of visible markers in _markerPositions
                    closestNonVisibleLeftIndex = -1;
                    closestNonVisibleRightIndex = -1;

                    // A linear scan in list order. Markers before Start update the left neighbour,
                    // markers inside update min/max and lo/hi, and the first marker past Stop ends
                    // the loop. Example: positions 10, 20, 30, 40 with location 15..35 give left
                    // 0, lo 1, hi 2, right 3.
                    for (int placementIndex = 0; placementIndex < count; placementIndex++)
                    {
                        var item = _markerPositions[placementIndex];
                        // Breaking here assumes Position never decreases along the list, so every
                        // later marker is past Stop too.
                        if (item.Position > location.Stop)
                        {
                            closestNonVisibleRightIndex = placementIndex;
                            break;
                        }
                        else if (item.Position < location.Start)
                        {
                            // Overwritten on each marker left of Start, so it ends on the one
                            // nearest the range.
                            closestNonVisibleLeftIndex = placementIndex;
                        }
                        else if (item.Position >= location.Start && item.Position <= location.Stop)
                        {
                            if (maxMarkerIndex < item.MarkerIndex)
                            {
                                maxMarkerIndex = item.MarkerIndex;
                            }
                            if (minMarkerIndex > item.MarkerIndex)
                            {
                                minMarkerIndex = item.MarkerIndex;
                            }
                            if (lo > placementIndex) lo = placementIndex;
                            if (hi < placementIndex) hi = placementIndex;
                        }
                    }

                    // If lo still holds its sentinel, no marker fell inside the range.
                    if (lo == Int32.MaxValue)
                    {
                        // No visible marker was found
                        maxMarkerIndex = -1;
                        minMarkerIndex = -1;
                        lo = -1;
                        hi = -1;
                        visibleCount = 0;
                        visibleMarkers = Enumerable.Empty<WGVMarkerPosition>();
                    }
                    else
                    {
                        // In the example above, hi 2 and lo 1 give visibleCount 2. ToArray copies
                        // every marker on each call that misses the cache, and lo and hi bound the
                        // visible run within that copy.
                        visibleCount = hi - lo + 1;
                        var positions = _markerPositions.Values.ToArray();
                        visibleMarkers = new ArrayEnumerable<WGVMarkerPosition>(positions, lo, hi, 1); // Assuming _markerPositions and (hence) positions are sorted
                    }
                }

                // Stored after every branch, including the empty one, so an unchanged location
                // skips the scan next time.
                _lastMaxMarkerIndex = maxMarkerIndex;
                _lastMinMarkerIndex = minMarkerIndex;
                _lastVisibleMarkers = visibleMarkers;
                _lastRequestedLocation = location;
                _lastVisibleCount = visibleCount;
                _lastClosestNonVisibleLeftIndex = closestNonVisibleLeftIndex;
                _lastClosestNonVisibleRightIndex = closestNonVisibleRightIndex;
                return visibleMarkers;
            }
        }

        /// <summary>
        /// startIndex is a list position and is itself included in the search. The walk stops at
        /// the first marker whose sampleY entry, read by MarkerIndex, is not -1, and returns null
        /// if none is found. A left search from -1 or a right search from Count returns null at
        /// once; any other start index must be within 0..Count-1.
        /// </summary>
        public WGVMarkerPosition? GetNextAvailableMarker(int startIndex, bool searchLeft, short[] sampleY)
        {
            // NOTE: searchs from start index
            if (searchLeft)
            {
                for (int i = startIndex; i >= 0; i--)
                {
                    var placementIndex = _markerPositions[i].MarkerIndex;
                    if (sampleY[placementIndex] != (short)-1)
                    {
                        return _markerPositions[i];
                    }
                }
            }
            else
            {
                for (int i = startIndex; i < _markerPositions.Count; i++)
                {
                    var placementIndex = _markerPositions[i].MarkerIndex;
                    if (sampleY[placementIndex] != (short)-1)
                    {
                        return _markerPositions[i];
                    }
                }
            }

            return null;
        }
    }

    /// <summary>
    /// An immutable value pairing a marker's row number and probeset name with its translated
    /// position and chromosome short name.
    /// </summary>
    public struct WGVMarkerPosition
    {
        public int MarkerIndex { get; }
        public string ProbesetName { get; }
        public long Position { get; }
        public string ChrShortname { get; }

        public WGVMarkerPosition(int markerIndex, string probesetName, long position, string chrShortname)
        {
            MarkerIndex = markerIndex;
            ProbesetName = probesetName;
            Position = position;
            ChrShortname = chrShortname;
        }
    }
}
