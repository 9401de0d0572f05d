/*
 * Kinds of table column, followed by the value types a column can hold.
 */
namespace AGATHA_ResultViews.Table.Column
{
    public enum ColumnType
    {
        ID,
        Normal,
        Hyperlink,
        Pathway,
        Other
    }

    public enum SupportedColumnValueType
    {
        String,
        Float,
        Double,
        Bool,
        Int,
        Long,
        Time
    }
}
