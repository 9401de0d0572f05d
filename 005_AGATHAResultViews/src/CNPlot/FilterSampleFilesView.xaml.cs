/*
 * Code-behind for a checkable sample list with a select-all header box. The view model holds the
 * collection passed in, so ticking a row edits the caller's models directly. When loaded, it locks
 * the host window's size and sets its width from the measured DataGrid columns. The header box is
 * three-state: checked when every sample is checked, unchecked when none is, and indeterminate
 * otherwise.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using AGATHA_ResultViews.CNPlot.Model;

namespace AGATHA_ResultViews.CNPlot
{
    /// <summary>
    /// Interaction logic for FilterSampleFilesView.xaml
    /// </summary>
    public partial class FilterSampleFilesView : UserControl
    {
        private readonly FilterSampleFilesVm _vm;

        public FilterSampleFilesView(System.Collections.ObjectModel.ObservableCollection<FilterSampleFileModel> samples)
        {
            _vm = new FilterSampleFilesVm(samples);
            InitializeComponent();

            DataContext = _vm;
            Loaded += UserControl_Loaded;

            // Called after InitializeComponent, because chkSelectAll exists only from then on.
            SetHeaderCheckBoxState();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            var window = Window.GetWindow(this);
            if (window != null)
            {
                window.ResizeMode = ResizeMode.NoResize;

                // Done in Loaded because column ActualWidth is only measured once layout has run.
                var width = GetRealWidth(DataGrid);
                const int defaultSampleCount = 11; // A column show a 11 sample, maximum.
                // More than 11 rows means a vertical scrollbar appears, so a wider margin is
                // added. For example, columns summing to 300 with 12 samples give a window width
                // of 345, or 325 with 11 samples.
                if (DataGrid.ItemsSource.OfType<object>().Count() > defaultSampleCount)
                {
                    window.Width = width + 45; // Padding of CheckBox and vertical Scroll
                }
                else
                {
                    window.Width = width + 25;
                }
            }
        }

        private double GetRealWidth(DataGrid dataGrid)
        {
            return dataGrid.Columns.Sum(column => column.ActualWidth);
        }

        private void ChkSelectAll_Checked(object sender, RoutedEventArgs e)
        {
            foreach (var sample in _vm.Samples)
            {
                sample.IsChecked = true;
            }
        }

        private void ChkSelectAll_Unchecked(object sender, RoutedEventArgs e)
        {
            foreach (var sample in _vm.Samples)
            {
                sample.IsChecked = false;
            }
        }

        private void ChekBox_Click(object sender, RoutedEventArgs e)
        {
            SetHeaderCheckBoxState();
        }

        private void SetHeaderCheckBoxState()
        {
            // Starts indeterminate and is overwritten only when the samples are all checked or all
            // unchecked. With no samples both All checks are true, and the later one leaves the
            // box unchecked.
            chkSelectAll.IsChecked = null;

            var isCheckedAll = _vm.Samples.All(x => x.IsChecked);
            
            if (isCheckedAll)
            {
                chkSelectAll.IsChecked = true;
            }

            var isCheckedNone = _vm.Samples.All(x => x.IsChecked == false);
            if (isCheckedNone)
            {
                chkSelectAll.IsChecked = false;
            }
        }
    }
}
