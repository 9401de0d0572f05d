/*
 * Ties a lifetime to a WPF element: on the first Unloaded event it detaches its handler, drops the
 * element reference and raises Expired.
 */
using System;
using System.Windows;

namespace AGATHA_ResultViews.CNPlot;

public class FrameworkElementLifetime : ViewLifetime
{
    private FrameworkElement? _view;

    public FrameworkElementLifetime(FrameworkElement view)
    {
        _view = view;
        _view.Unloaded += ViewUnloaded;
    }

    private void ViewUnloaded(object sender, EventArgs e)
    {
        _view!.Unloaded -= ViewUnloaded;
        _view = null;
        OnExpired();
    }
}
