/*
 * How a column's filter conditions combine: Or, or And.
 */
namespace AGATHA_ResultViews.Table.Column
{
    public enum ColumnFilterMode
    {
        Or,
        And
    }
}
