using System.Windows.Controls;

namespace AGATHA_ResultViews.Table.SNPSummary
{
    /// <summary>
    /// The view of the probeset summary tab: the table with the tab's commands in its toolbar.
    /// </summary>
    public partial class SNPSummaryTabView : UserControl
    {
        public SNPSummaryTabView()
        {
            InitializeComponent();
        }
    }
}
