using System.Windows.Controls;

namespace AGATHA_ResultViews.Table.CNDiscoverySegments
{
    /// <summary>
    /// Tab view of the CN discovery segments table: the table, bound to the tab's Table.
    /// </summary>
    public partial class CNDiscoverySegmentsTableTabView : UserControl
    {
        public CNDiscoverySegmentsTableTabView()
        {
            InitializeComponent();
        }
    }
}
