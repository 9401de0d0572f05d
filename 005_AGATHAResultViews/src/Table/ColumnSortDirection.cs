using System.Windows.Controls;

namespace AGATHA_ResultViews.Table
{
    /// <summary>
    /// Mode indicating whether a sample column is hidden, sorted ascending, or sorted descending.
    /// </summary>
    public enum ColumnSortDirection { Ascending, Descending, None };
}
