/*
 * Reports whether a value is, or is not, in the list that a filter string describes.
 */
namespace AGATHA_ResultViews.Table
{
    public interface IListComparer
    {
        bool InList(string filterString, string value);


        bool NotInList(string filterString, string value);
    }
}
