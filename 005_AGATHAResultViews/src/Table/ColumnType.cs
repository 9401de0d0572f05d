/*
 * Column kinds: the ID column, an ordinary column, or a hyperlink.
 */
namespace AGATHA_ResultViews.Table
{
    public enum ColumnType
    {
        ID,
        Normal,
        Hyperlink
    } 
}
