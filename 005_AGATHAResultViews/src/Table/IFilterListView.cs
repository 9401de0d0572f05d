namespace AGATHA_ResultViews.Table
{
    /// <summary>
    /// Interface for the basic view that gives you the item count and filter list
    /// Allows access through the <see cref="FilterManagerView"/> to create Zip64Base filter strings from views of this type
    /// </summary>
    public interface IFilterListView
    {
        /// <summary>
        /// Handles filter through the <see cref="FilterManagerView"/>
        /// </summary>
        /// <returns>Zip64Base filter string</returns>
        string GetZip64BaseFilterString();
    }
}
