/*
 * Hosts the heat map for a given view model and repaints HeatMapControl each time the view model
 * raises ChromosomeUpdated, because the control draws in OnRender rather than through bindings.
 */
using System.Windows.Controls;

namespace AGATHA_ResultViews.HeatMap
{
    public partial class HeatMapView : UserControl
    {
        public HeatMapView(HeatMapTabVM viewModel)
        {
            this.DataContext = viewModel;
            InitializeComponent();
            var vm = this.DataContext as HeatMapTabVM;

            if (vm != null)
            {
                vm.ChromosomeUpdated += FilterSampleUpdated;
            }
        }

        private void FilterSampleUpdated(object sender, System.EventArgs e)
        {
            this.HeatMapControl.InvalidateVisual();
        }
    }
}
