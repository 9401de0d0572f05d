using System.Linq;
using AGATHA_ResultViews.Common;

namespace AGATHA_ResultViews.Table
{
    /// <summary>
    /// Mode indicating whether a sample must satisfy just one filter from a given column to be kept, 
    /// or multiple filters for that column.
    /// </summary>
    public enum ColumnFilterMode
    {
        /// <summary>
        /// A row passes if any one filter on the column matches.
        /// </summary>
        Or,
        /// <summary>
        /// A row must match every filter on the column.
        /// </summary>
        And
    }
}
