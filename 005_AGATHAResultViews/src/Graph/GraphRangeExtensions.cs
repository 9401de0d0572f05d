using System;

namespace AGATHA_ResultViews.Graph
{
    /// <summary>
    /// Utility class with handy extension methods for graph ranges
    /// </summary>
    public static class GraphRangeExtensions
    {
        /// <summary>
        /// Handy little method that extends GraphRange. It checks if a given value is within this range.
        /// If the value is not within this range, this range is resized to include the given value
        /// and a new range is returned.
        /// </summary>
        /// <param name="range"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public static GraphRange Include(this GraphRange range, double value)
        {
            // Returns the same range when the value already lies inside it, and otherwise a new
            // range with only one end moved.
            if (value < range.Min) return new GraphRange(value, range.Max);
            if (value > range.Max) return new GraphRange(range.Min, value);
            return range;
        }

        public static GraphRange Subsume(this GraphRange thisRange, GraphRange otherRange)
        {
            // Widens this range just enough to cover both ends of the other one; the other range's
            // length is never shrunk.
            return thisRange.Include(otherRange.Min).Include(otherRange.Max);
        }

        public static GraphRange Extend(this GraphRange thisRange, Double extent)
		{
            return new GraphRange(thisRange.Min - extent, thisRange.Max + extent);
        }

        public static GraphRange InflateByFactor(this GraphRange thisRange, double inflationFactor)
        {
            // The factor applies to each side, so a 0–10 range with 0.1 becomes -1–11.
            var inflationAmount = thisRange.Length * inflationFactor;
            return new GraphRange(thisRange.Min - inflationAmount, thisRange.Max + inflationAmount);
        }
    }
}
