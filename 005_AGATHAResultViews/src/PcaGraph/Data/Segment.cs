/*
 * A chromosome interval whose Min and Max mirror Start and End, with overlap tests used by span
 * queries.
 */
using System.Linq;

namespace AGATHA_ResultViews.PcaGraph.Data
{
    class Segment : ISegment
    {
        public string Chr { get; set; }
        public int Start { get; set; }
        public int End { get; set; }
        public int State { get; set; }
        public int Expected { get; set; }
        public int Max { get => End; }
        public int Min { get => Start; }

        /// <summary>
        /// Reports overlap, not containment: any shared point counts.
        /// </summary>
        public bool Contains(ISpan s)
        {
            return IsOverlapMinMax(s.Min, s.Max);
        }

        // ref: http://knowledge.usask.ca/articles/CS/3_1_8.html
        public bool IsOverlapMinMax(int min, int max)
        {
            // Start is inclusive. End is exclusive for queries beginning after Start. For 10-20,
            // range 5-10 and point 10 overlap, but point 20 and range 20-30 do not.
            if (min <= this.Min)
            {
                return (max >= this.Min);
            }

            return (min < this.Max);
        }

        // ref: http://knowledge.usask.ca/articles/CS/3_1_8.html
        public bool IsOverlapPoint(int location)
        {
            return IsOverlapMinMax(location, location);
        }
    }
}
