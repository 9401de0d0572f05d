/*
 * Builds new GraphRange values from existing ones without changing them. They can be widened to
 * include a point or another range, padded by a fixed amount, or padded by a fraction of their
 * length.
 */
namespace AGATHA_ResultViews.Common
{
    public static class GraphRangeExtensions
    {
        /// <summary>
        /// A value already inside the range returns it unchanged. For example, 0..10 including 15
        /// gives 0..15, and including -2 gives -2..10.
        /// </summary>
        public static GraphRange Include(this GraphRange range, double value)
        {
            if (value < range.Min)
            {
                return new GraphRange(value, range.Max);
            }

            if (value > range.Max)
            {
                return new GraphRange(range.Min, value);
            }
            return range;
        }

        public static GraphRange Subsume(this GraphRange thisRange, GraphRange otherRange)
        {
            return thisRange.Include(otherRange.Min).Include(otherRange.Max);
        }

        public static GraphRange Extend(this GraphRange thisRange, double extent)
        {
            return new GraphRange(thisRange.Min - extent, thisRange.Max + extent);
        }

        /// <summary>
        /// The factor is applied to each side. For example, 0..10 with a factor of 0.1 becomes
        /// -1..11, so the total length grows by twice the factor.
        /// </summary>
        public static GraphRange InflateByFactor(this GraphRange thisRange, double inflationFactor)
        {
            var delta = thisRange.Length * inflationFactor;
            return new GraphRange(thisRange.Min - delta, thisRange.Max + delta);
        }
    }
}
