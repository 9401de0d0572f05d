/*
 * Maps a view model to its view, handing the injected dialog service to any CNPlotView it creates.
 */
using System.Windows;
using DataAccess.Services;

namespace AGATHA_ResultViews.CNPlot;

public class DefaultViewFactory : IViewFactory
{
    private readonly IDialogService _dialogService;

    public DefaultViewFactory(IDialogService dialogService)
    {
        _dialogService = dialogService;
    }

    public FrameworkElement ResolveView(object viewModel)
    {
        // This is an exact type comparison, so a subclass of CNPlotVM gets the empty element.
        if (viewModel.GetType() == typeof(CNPlotVM))
            return new CNPlotView(viewModel, _dialogService);

        return new FrameworkElement();
    }
}
