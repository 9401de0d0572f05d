using System.Collections.ObjectModel;
using System.Windows.Media;
using AGATHA_Resources;

namespace AGATHA_ResultViews.ClusterGraph
{
    /// <summary>
    /// One entry of the cluster legend: a genotype ellipse in its colour, or a line type.
    /// </summary>
    public class ClusterLegendItemVM
    {
        public string Label { get; }
        public Color Color { get; }
        public bool IsEllipse { get; }

        public ClusterLegendItemVM(string label, Color color, bool isEllipse)
        {
            Label = label;
            Color = color;
            IsEllipse = isEllipse;
        }
    }

    /// <summary>
    /// The legend beside the cluster graph: the genotype of each drawn cluster model with its
    /// colour, then the prior and posterior line types.
    /// </summary>
    public class ClusterLegendVM : BaseVM
    {
        public ObservableCollection<ClusterLegendItemVM> Items { get; } = new ObservableCollection<ClusterLegendItemVM>();

        public void ClearClusterLegend()
        {
            Items.Clear();
        }

        public void AddEllipsis(string genotype, Color color)
        {
            Items.Add(new ClusterLegendItemVM(genotype, color, true));
        }

        public void AddPriorLineTypeLegend()
        {
            Items.Add(new ClusterLegendItemVM("Prior", Colors.Black, false));
        }

        public void AddPosteriorLineTypeLegend()
        {
            Items.Add(new ClusterLegendItemVM("Posterior", Colors.Black, false));
        }
    }
}
