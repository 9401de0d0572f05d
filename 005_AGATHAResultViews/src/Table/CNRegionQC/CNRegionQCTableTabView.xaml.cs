using System.Windows.Controls;

namespace AGATHA_ResultViews.Table.CNRegionQC
{
    /// <summary>
    /// Tab view of the CN region QC table: the table, bound to the tab's Table.
    /// </summary>
    public partial class CNRegionQCTableTabView : UserControl
    {
        public CNRegionQCTableTabView()
        {
            InitializeComponent();
        }
    }
}
