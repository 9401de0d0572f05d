using System.Windows.Controls;

namespace AGATHA_ResultViews.Table.CNSegments
{
    /// <summary>
    /// Tab view of the CN segments table: the table, bound to the tab's Table.
    /// </summary>
    public partial class CNSegmentsTableTabView : UserControl
    {
        public CNSegmentsTableTabView()
        {
            InitializeComponent();
        }
    }
}
