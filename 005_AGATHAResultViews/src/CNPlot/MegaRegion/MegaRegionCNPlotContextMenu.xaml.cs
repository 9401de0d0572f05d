using System.Windows;
using AGATHA_ResultViews.Table;

namespace AGATHA_ResultViews.CNPlot.MegaRegion
{
    /// <summary>
    /// Menu of the mega region CN plot's selected points.
    /// </summary>
    public partial class MegaRegionCNPlotContextMenu
    {
        private readonly ITableVM _tableVM;

        public MegaRegionCNPlotContextMenu(ITableVM table)
        {
            InitializeComponent();

            _tableVM = table;
        }

        /// <summary>
        /// Copies the IDs of the selected rows to the clipboard.
        /// </summary>
        private void Copy_ID_Click(object sender, RoutedEventArgs e)
        {
            _tableVM?.CopySelection(true);
        }
    }
}
