/*
 * Column header whose filter button opens the filter dialog through the bound ColumnVM's command.
 */
using System.Windows;
using System.Windows.Controls;

namespace AGATHA_ResultViews.Table.Column
{
    /// <summary>
    /// Interaction logic for ColumnHeader.xaml
    /// </summary>
    public partial class ColumnHeader : UserControl
    {
        public ColumnHeader()
        {
            InitializeComponent();
        }

        private void FilterButton_Click(object sender, RoutedEventArgs e)
        {
            ColumnVM cvm = DataContext as ColumnVM;
            // With any other data context the click stays unhandled and keeps routing.
            if (cvm != null)
            {
                cvm.ShowFilterDialogCommand.Execute(null);
                e.Handled = true;
            }
        }
    }
}
