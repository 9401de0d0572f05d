/*
 * Adorner that draws the lasso as a dashed magenta open polyline over the adorned control, clipped
 * to ViewPort or, when none is set, to the control's render size. Each AddPoint appends a line
 * segment and requests a redraw, and GetPath builds the geometry the control uses for selection.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;

namespace AGATHA_ResultViews.Graph
{
    public class GraphLassoAdorner : Adorner
    {
        public static readonly Pen LassoPen;
        private readonly PathSegmentCollection _segments = new PathSegmentCollection();
		public Rect? ViewPort { get; set; }
		public bool AlignPathToViewport { get; set; }

		public GraphLassoAdorner(UIElement adornedElement)
            : base(adornedElement)
        {
            // Not hit-testable, so mouse events keep reaching the control underneath while
            // dragging.
            IsHitTestVisible = false;
            AlignPathToViewport = false;
        }

        static GraphLassoAdorner()
        {
            // Shared and frozen so one pen serves every instance.
            LassoPen = new Pen(Brushes.Magenta, 1) {DashStyle = new DashStyle(new[] {4.0, 4.0}, 0)};
            LassoPen.Freeze();
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            if (_segments.Count <= 0) return;

            var vp = ViewPort ?? GetDefaultViewport();

            // clip to viewport
            drawingContext.PushClip(new RectangleGeometry(vp));

			// render the path
			drawingContext.DrawGeometry(null, LassoPen, GetPath());
            drawingContext.Pop();
        }

        private Rect GetDefaultViewport()
        {
            return new Rect(0, 0, AdornedElement.RenderSize.Width, AdornedElement.RenderSize.Height);
        }

        public PathGeometry GetPath()
        {
            // The first segment's point doubles as the figure's start, so at least one point must
            // have been added; OnRender checks for that before calling here.
            var points = new PathFigure(((LineSegment)_segments[0]).Point, _segments, false);
            return new PathGeometry(new List<PathFigure> { points });
        }

        public void AddPoint(Point p)
        {
            _segments.Add(new LineSegment(p, true));
            InvalidateVisual();
        }
    }
}
