using System.Windows.Controls;

namespace AGATHA_ResultViews.ClusterGraph
{
    /// <summary>
    /// The plot area of the cluster graph tab: the marker name over the cluster graph control.
    /// </summary>
    public partial class ClusterGraphSubView : UserControl
    {
        public ClusterGraphSubView()
        {
            InitializeComponent();
        }
    }
}
