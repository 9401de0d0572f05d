using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using AGATHA_Resources;
using AGATHA_ResultViews.PcaGraph.Data;
using DataAccess.Services;

namespace AGATHA_ResultViews.PcaGraph
{
    /// <summary>
    /// The tab of a PCA run: PcaGraphView with the 3-D plot of the samples in its plot area and the
    /// share of the variance that the three plotted components hold in its table area.
    /// </summary>
    public class PcaGraphTabVM : TabVM
    {
        private readonly IDialogService _dialogService;

        public PcaGraphTabVM(PcaGraphControlViewModel graph, PrincipleComponentAnalysis pca, IDialogService dialogService)
            : base("PCA")
        {
            Graph = graph;
            _dialogService = dialogService;
            Proportions = string.Join(Environment.NewLine, Enumerable.Range(0, 3).Select(axis => $"PC{axis + 1}: {pca.GetComponentProportion(axis):0.##} %"))
                          + $"{Environment.NewLine}Total: {pca.GetTotalComponentProportions():0.##} %";
        }

        public PcaGraphControlViewModel Graph { get; }

        public string Proportions { get; }

        protected override FrameworkElement CreateView()
        {
            var view = new PcaGraphView(_dialogService);
            view.PlotGrid.Children.Add(new PcaGraphControlView { DataContext = Graph });
            view.TableGrid.Children.Add(new TextBlock { Text = Proportions });
            return view;
        }
    }
}
