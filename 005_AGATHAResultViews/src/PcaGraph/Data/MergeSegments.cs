/*
 * Sorts segments by chromosome and then by start, and merges overlapping ones into new Segment
 * objects for each chromosome. CompareSegment supplies the order. The two-argument overload does
 * the work, and the one-argument overload passes CancellationToken.None.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace AGATHA_ResultViews.PcaGraph.Data
{
    public class MergeSegments
    {
        public static int CompareSegment(ISegment s1, ISegment s2)
        {
            // Chromosome names compare as strings, so "10" sorts before "2". Within a chromosome
            // the order is by Start.
            if (s1.Chr == s2.Chr)
            {
                return s1.Start.CompareTo(s2.Start);
            }
            else
            {
                return s1.Chr.CompareTo(s2.Chr);
            }
        }

        // merge a sorted interval
        public static List<ISegment> MergeIntervalsInPlace(List<ISegment> segments)
        {
            return MergeIntervalsInPlace(segments, CancellationToken.None);
        }

        // merge a sorted interval
        public static List<ISegment> MergeIntervalsInPlace(List<ISegment> segments, CancellationToken cancellationToken)
        {
            // Results are fresh Segment copies, so extending an End below never touches the
            // caller's objects. The caller's list is still reordered by the Sort.
            var result = new List<Segment>();

            // sort the segments
            segments.Sort(CompareSegment);

            ISegment currSeg = null;
            // read the sorted segments, merge the overlapped segments
            foreach (var seg in segments)
            {
                // Checked once per segment, so a cancelled token throws partway through the loop.
                cancellationToken.ThrowIfCancellationRequested();

                // A change of chromosome always starts a new output segment. currSeg only tracks
                // which chromosome the current run belongs to.
                if (currSeg == null || (currSeg != null && currSeg.Chr != seg.Chr /* not the same chromosome */))
                {
                    currSeg = seg;
                    result.Add(new Segment
                    {
                        Chr = seg.Chr,
                        Start = seg.Start,
                        End = seg.End
                    });
                }
                else // need to check whether the segment can be merged
                {
                    var lastSeg = result[result.Count - 1];

                    // not overlap
                    if (lastSeg.End < seg.Start)
                    {
                        result.Add(new Segment
                        {
                            Chr = seg.Chr,
                            Start = seg.Start,
                            End = seg.End
                        });
                    }
                    // overlap
                    else if (lastSeg.End < seg.End)
                    {
                        // A segment lying wholly inside the last one reaches neither branch and is
                        // absorbed without change.
                        lastSeg.End = seg.End;
                    }
                }
            }

            // cast to list<ISegment>
            return result.Cast<ISegment>().ToList();
        }
    }

}
