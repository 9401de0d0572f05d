using System.Windows.Controls;

namespace AGATHA_ResultViews.Table.CNSummary
{
    /// <summary>
    /// Tab view of the CN summary table: the table, bound to the tab's Table.
    /// </summary>
    public partial class CNSummaryTableTabView : UserControl
    {
        public CNSummaryTableTabView()
        {
            InitializeComponent();
        }
    }
}
