/*
 * Decorates a points renderer. Before delegating, it passes the same point sequence to an optional
 * callback, which may be null.
 */
using System;
using System.Collections.Generic;

namespace AGATHA_ResultViews.CNPlot.Rendering;

public class CachingPointsRenderer : IPointsRenderer
{
    private readonly IPointsRenderer _internalRenderer;
    private readonly Action<IEnumerable<PointRenderModel>> _updateCacheAction;

    public CachingPointsRenderer(
        IPointsRenderer internalRenderer, 
        Action<IEnumerable<PointRenderModel>> updateCacheAction)
    {
        _internalRenderer = internalRenderer;
        _updateCacheAction = updateCacheAction;
    }
        
    public void Render(IEnumerable<PointRenderModel> points)
    {
        // The callback runs first and receives the same sequence object that the inner renderer
        // then draws.
        _updateCacheAction?.Invoke(points);
        _internalRenderer.Render(points);
    }
}
