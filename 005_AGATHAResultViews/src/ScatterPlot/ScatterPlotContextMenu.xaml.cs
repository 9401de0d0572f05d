using System.Windows;
using System.Windows.Controls;
using AGATHA_ResultViews.Table;

namespace AGATHA_ResultViews.ScatterPlot
{
    /// <summary>
    /// Interaction logic for ScatterPlotContextMenu.xaml
    /// </summary>
    public partial class ScatterPlotContextMenu
    {
        /// <summary>
        /// May be null, in which case the menu item does nothing.
        /// </summary>
        private readonly ITableVM _tableVM;

        /// <summary>
        /// Constructor for a table context menu
        /// </summary>
        /// <param name="item">Parent item</param>
        public ScatterPlotContextMenu(ITableVM item)
        {
            InitializeComponent();

            _tableVM = item;
        }

        /// <summary>
        /// Copy the ID to the clipboard.
        /// </summary>
        private void Copy_ID_Click(object sender, RoutedEventArgs e)
        {
            if (_tableVM != null)
            {
                // Passing true limits the copy to the ID rather than the full selection.
                _tableVM.CopySelection(true);
            }
        }
    }
}
