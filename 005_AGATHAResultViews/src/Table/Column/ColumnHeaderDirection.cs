/*
 * Orientation options for a column header: Horizontal, TallHorizontal or Vertical.
 */
namespace AGATHA_ResultViews.Table.Column
{
    public enum ColumnHeaderDirection
    {
        Horizontal,
        TallHorizontal,
        Vertical
    }
}
