#region

using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using AGATHA_Library;
using AGATHA_ResultViews.Common;

#endregion

namespace AGATHA_ResultViews.Table
{
    /// <summary>
    /// Direction that the column header text in the table should be displayed.
    /// <see cref="Horizontal"/> is sideways horizontal.
    /// <see cref="TallHorizontal"/> is actual horizontal.
    /// <see cref="Vertical"/> is vertical.
    /// </summary>
    public enum ColumnHeaderDirection
    { 
        /// <summary>
        /// The values map to the meanings given in the summary above, not to their names.
        /// </summary>
        Horizontal, 
        TallHorizontal, 
        Vertical 
    }
}
