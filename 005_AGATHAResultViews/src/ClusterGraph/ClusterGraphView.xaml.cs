/*
 * Code-behind for a plot control that saves the graph as a PNG, exposes the visibility of an inner
 * sub-view, and turns the chosen combo-box label into the view model's GraphType.
 */
using System.Windows;
using System.Windows.Controls;
using AGATHA_ResultViews.Common;
using AGATHA_ResultViews.Graph;
using DataAccess.Services;

namespace AGATHA_ResultViews.ClusterGraph
{
    public partial class ClusterGraphView : PlotUserControl
    {
        public ClusterGraphView(IDialogService dialogService) : base(dialogService)
        {
            InitializeComponent();
        }

        /// <summary>
        /// Before the sub-view exists, the getter reports Visible and the setter discards the
        /// value.
        /// </summary>
        public Visibility ClusterGraphVisibility
        {
            get
            {
                return clusterGraphSubView != null ? clusterGraphSubView.Visibility : Visibility.Visible;
            }
            set
            {
                if (clusterGraphSubView != null)
                {
                    clusterGraphSubView.Visibility = value;
                }
            }
        }
        /// <summary>
        /// Hands the visual and its scroll viewer to the inherited PNG saver.
        /// </summary>
        private void SavePngButton_Click(object sender, RoutedEventArgs e)
        {
            SavePngImage(VisualControl, ScrollViewer);
        }

        private void GraphType_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Without a view model, setting GraphType below would throw a NullReferenceException.
            if (DataContext == null)
            {
                return;
            }

            // Requires ComboBoxItem entries with string Content; other item types make these casts
            // throw.
            string label = (string) ((ComboBoxItem) ((ComboBox) sender).SelectedItem).Content;
            // A label matching neither constant falls through to ClusterGraph.
            if (label == ClusterGraphVM.SignalClusterGraphLabel)
            {
                ((ClusterGraphVM) DataContext).GraphType = GraphType.SignalClusterGraph;
            }
            else if (label == ClusterGraphVM.Log2GraphLabel)
            {
                ((ClusterGraphVM) DataContext).GraphType = GraphType.Log2Graph;
            }
            else
            {
                ((ClusterGraphVM) DataContext).GraphType = GraphType.ClusterGraph;
            }
        }
    }
}
