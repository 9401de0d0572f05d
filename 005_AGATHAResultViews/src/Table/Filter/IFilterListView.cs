/*
 * Supplies the list's filter state as a string through GetZip64BaseFilterString.
 */
namespace AGATHA_ResultViews.Table.Filter
{
    public interface IFilterListView
    {
        string GetZip64BaseFilterString();
    }
}
