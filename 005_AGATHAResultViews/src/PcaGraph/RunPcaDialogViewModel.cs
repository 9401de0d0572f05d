/*
 * Backs the dialog for running PCA: it holds the chosen running option and the selected sample
 * count, and creates its own view bound to itself.
 */
using AGATHA_ResultViews.Graph;
using System.Windows.Controls;

namespace AGATHA_ResultViews.PcaGraph
{
    public class RunPcaDialogViewModel : AGATHA_Resources.BaseVM
    {
        private PcaRunningOptions _runningOption;
        
        public RunPcaDialogViewModel(int selectedSamplesCount)
        {
            SelectedSamplesCount = selectedSamplesCount;
            // The view is built once here with this instance as its DataContext, so its bindings
            // read RunningOption and SelectedSamplesCount.
            View = new RunPcaDialogView() {DataContext = this};
        }

        public PcaRunningOptions RunningOption
        {
            get => _runningOption;
            set => SetField(ref _runningOption, value, "RunningOption");
        }

        public int SelectedSamplesCount { get; }

        public RunPcaDialogView View { get; }
    }
}
