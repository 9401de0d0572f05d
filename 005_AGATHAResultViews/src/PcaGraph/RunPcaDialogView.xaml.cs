using System.Windows;
using System.Windows.Controls;

namespace AGATHA_ResultViews.PcaGraph
{
    /// <summary>
    /// Asks whether PCA runs on the selected samples or on all of them.
    /// </summary>
    public partial class RunPcaDialogView : UserControl
    {
        public RunPcaDialogView()
        {
            InitializeComponent();
        }

        private void Option_Checked(object sender, RoutedEventArgs e)
        {
            if (DataContext is RunPcaDialogViewModel vm)
            {
                vm.RunningOption = sender == AllOption ? PcaRunningOptions.All : PcaRunningOptions.Selected;
            }
        }
    }
}
