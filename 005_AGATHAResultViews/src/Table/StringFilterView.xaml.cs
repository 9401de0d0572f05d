/*
 * Code-behind for a filter control whose load handler focuses its text box and selects its
 * contents.
 */
using System.Windows;
using System.Windows.Controls;

namespace AGATHA_ResultViews.Table
{
    /// <summary>
    /// Interaction logic for StringFilterView.xaml
    /// </summary>
    internal partial class StringFilterView : UserControl
    {
        public StringFilterView()
        {
            InitializeComponent();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (this.filterTextBox != null && this.filterTextBox.Focusable)
            {
                this.filterTextBox.Focus();
                // Selecting all existing text lets the first keystroke replace a previous filter
                // value instead of appending to it.
                this.filterTextBox.SelectAll();
            }
        }
    }
}
