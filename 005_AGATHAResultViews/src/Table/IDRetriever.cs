using AGATHA_ResultViews.Table.Row;

namespace AGATHA_ResultViews.Table
{
    /// <summary>
    /// Make the ID column behave like the numeric or string column making the header controls functional
    /// </summary>
    internal class IDRetriever : IValueRetriever<string>
    {
        /// <summary>
        /// Always succeeds, because every row carries an ID, so the ID column never shows an empty
        /// cell.
        /// </summary>
        bool IValueRetriever<string>.TryGetValue(RowVM row, out string value)
        {
            value = row.ID;
            return true;
        }
    }
}
