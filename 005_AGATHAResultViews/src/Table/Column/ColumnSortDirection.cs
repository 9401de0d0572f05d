/*
 * Sort state of a column; None leaves it unsorted.
 */
namespace AGATHA_ResultViews.Table.Column
{
    public enum ColumnSortDirection
    {
        Ascending,
        Descending,
        None
    }
}
