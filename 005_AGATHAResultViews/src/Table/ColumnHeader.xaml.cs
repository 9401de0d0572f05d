/*
 * Column header control whose filter button opens the filter dialog through the bound ColumnVM's
 * ShowFilterDialogCommand.
 */
using System.Windows;
using System.Windows.Controls;

namespace AGATHA_ResultViews.Table
{
    // Interaction logic for ColumnHeader.xaml
    public partial class ColumnHeader : UserControl
    {
        public ColumnHeader()
        {
            InitializeComponent();
        }

        private void FilterButton_Click(object sender, RoutedEventArgs e)
        {
            ColumnVM cvm = DataContext as ColumnVM;
            if (cvm != null)
            {
                cvm.ShowFilterDialogCommand.Execute(null);
                // The click is marked handled only when a ColumnVM is bound, so it stops bubbling
                // to parent elements.
                e.Handled = true;
            }
        }
    }
}
