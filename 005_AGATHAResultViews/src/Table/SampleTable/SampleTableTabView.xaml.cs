using System.Windows.Controls;

namespace AGATHA_ResultViews.Table.SampleTable
{
    /// <summary>
    /// The view of the sample table tab: the table with the tab's commands in its toolbar.
    /// </summary>
    public partial class SampleTableTabView : UserControl
    {
        public SampleTableTabView()
        {
            InitializeComponent();
        }
    }
}
