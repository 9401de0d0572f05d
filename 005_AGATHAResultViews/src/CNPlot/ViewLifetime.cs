/*
 * Base for view lifetimes that raise Expired when the view goes away. Create returns a lifetime
 * that tracks a FrameworkElement's Unloaded event.
 */
using System;
using System.Windows;

namespace AGATHA_ResultViews.CNPlot;

public abstract class ViewLifetime
{
    public static ViewLifetime Create(FrameworkElement view)
    {
        return new FrameworkElementLifetime(view);
    }
    
    public event EventHandler? Expired;

    protected void OnExpired()
    {
        Expired?.Invoke(this, EventArgs.Empty);
    }
}
