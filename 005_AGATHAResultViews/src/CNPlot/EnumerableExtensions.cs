using System.Collections.Generic;

namespace AGATHA_ResultViews.CNPlot
{
    public static class EnumerableExtensions
    {
        /// <summary>
        /// A sequence of the given items, e.g. of one point.
        /// </summary>
        public static IEnumerable<T> MakeEnumerable<T>(params T[] items)
        {
            return items;
        }
    }
}
