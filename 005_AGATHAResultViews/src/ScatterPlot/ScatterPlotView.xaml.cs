/*
 * Code-behind for the scatter plot view, whose save button exports the plot visual, with its
 * scroll viewer, as a PNG through the base class's SavePngImage.
 */
using System.Windows;
using System.Windows.Controls;
using AGATHA_ResultViews.Common;
using DataAccess.Services;

namespace AGATHA_ResultViews.ScatterPlot
{
    /// <summary>
    /// Interaction logic for ScatterPlotView.xaml
    /// </summary>
    public partial class ScatterPlotView : PlotUserControl
    {
        public ScatterPlotView(IDialogService dialogService)
            : base(dialogService)
        {
            InitializeComponent();
        }

        private void SavePngButton_Click(object sender, RoutedEventArgs e)
        {
            SavePngImage(this.VisualControl, this.ScrollViewer);
        }
    }
}
