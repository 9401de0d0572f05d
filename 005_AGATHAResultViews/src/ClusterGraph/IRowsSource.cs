/*
 * Exposes a row count and whether only filtered rows are shown.
 */
namespace AGATHA_ResultViews.ClusterGraph
{
    public interface IRowsSource
    {
        int RowsCount { get; }
        bool ShowFilteredOnly { get; }
    }
}
