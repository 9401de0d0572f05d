using System.Collections.Generic;
using System.Linq;

namespace AGATHA_ResultViews.Summary
{
    internal static class EnumerableExtensions
    {
        /// <summary>
        /// Turns rows into columns: the i-th result holds the i-th value of every row, in row
        /// order. Rows shorter than the longest one leave their missing cells out.
        /// </summary>
        public static IEnumerable<IEnumerable<T>> Transpose<T>(this IEnumerable<IEnumerable<T>> rows)
        {
            List<List<T>> list = rows.Select(row => row.ToList()).ToList();
            int width = list.Count == 0 ? 0 : list.Max(row => row.Count);
            for (int i = 0; i < width; i++)
            {
                int column = i;
                yield return list.Where(row => column < row.Count).Select(row => row[column]).ToList();
            }
        }
    }
}
