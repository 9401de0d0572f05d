/*
 * Declares a lookup that returns the WPF element shown for a view model.
 */
using System.Windows;

namespace AGATHA_ResultViews.CNPlot
{
    public interface IViewFactory
    {
        FrameworkElement ResolveView(object viewModel);
    }
}
