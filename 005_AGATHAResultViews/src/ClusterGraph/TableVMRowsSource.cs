using AGATHA_ResultViews.Table;

namespace AGATHA_ResultViews.ClusterGraph
{
    /// <summary>
    /// The rows of the sample table as the cluster graph groups them.
    /// </summary>
    public class TableVMRowsSource : IRowsSource
    {
        private readonly ITableVM _table;

        public TableVMRowsSource(ITableVM table)
        {
            _table = table;
        }

        public int RowsCount => _table.Collection.Count;

        public bool ShowFilteredOnly => _table.ShowFilteredOnly;
    }
}
