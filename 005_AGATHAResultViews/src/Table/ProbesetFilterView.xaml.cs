/*
 * Code-behind for a filter panel: once it has loaded, it puts keyboard focus in the filter text
 * box and selects the existing text, so typing replaces it.
 */
using AGATHA_Resources;
using System.Windows;
using System.Windows.Controls;

namespace AGATHA_ResultViews.Table
{
    /// <summary>
    /// Interaction logic for ProbesetFilterView.xaml
    /// </summary>
    internal partial class ProbesetFilterView : UserControl
    {
        public ProbesetFilterView()
        {
            InitializeComponent();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Focusing is skipped when the box is absent or cannot take focus.
            if (filterTextBox?.Focusable == true)
            {
                filterTextBox.Focus();
                filterTextBox.SelectAll();
            }
        }
    }
}
