using System.Windows.Controls;

namespace AGATHA_ResultViews.Table.CNDiscoveryLohSegments
{
    /// <summary>
    /// Tab view of the LOH segments table: the table, bound to the tab's Table.
    /// </summary>
    public partial class CNDiscoveryLohSegmentsTableTabView : UserControl
    {
        public CNDiscoveryLohSegmentsTableTabView()
        {
            InitializeComponent();
        }
    }
}
