/*
 * Base WPF control for bitmap-drawn graphs that turns mouse input into hover tooltips, single-item
 * clicks and lasso selections over the points a subclass has drawn. Subclasses map data to pixels
 * with GetPoint, draw with DrawDataPoint and DrawSelectionPoint, and record each drawn item in
 * Locations. Find and the lasso test read only that list. A left press stores the drag start.
 * Movement past the system drag distance captures the mouse and starts a GraphLassoAdorner. The
 * release then hands the enclosed items to OnLassoCompleted, or, when there was no drag, passes
 * the nearest item to OnItemClicked.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using AGATHA_ResultViews.Common;
using AGATHA_ResultViews.Thresholds;
using Rectangle = System.Drawing.Rectangle;

namespace AGATHA_ResultViews.Graph
{
    public abstract class GraphControl<T> : ThresholdSetterControl
	{
        protected static readonly Color SelectionColor = Colors.Magenta;
        protected static readonly Color Black = Colors.Black;

        #region Dependency properties

        /// <summary>
        /// Carries no data of its own: because it is registered with AffectsRender, setting a new
        /// value, such as an incremented counter, makes the control render again.
        /// </summary>
        public static readonly DependencyProperty RefreshFlagProperty = DependencyProperty.Register(
           "RefreshFlag", typeof(int), typeof(GraphControl<T>), new FrameworkPropertyMetadata(0, FrameworkPropertyMetadataOptions.AffectsRender));

        public int RefreshFlag
        {
            get { return (int)GetValue(RefreshFlagProperty); }
            set { SetValue(RefreshFlagProperty, value); }
        }

        /// <summary>
        /// Also registered with AffectsRender, so assigning a different range redraws the control.
        /// </summary>
        public static readonly DependencyProperty RangeXProperty = DependencyProperty.Register(
            "RangeX", typeof(GraphRange), typeof(GraphControl<T>), new FrameworkPropertyMetadata(GraphRange.Default, FrameworkPropertyMetadataOptions.AffectsRender));

        public GraphRange RangeX
        {
            get { return (GraphRange)GetValue(RangeXProperty); }
            set { SetValue(RangeXProperty, value); }
        }

        #endregion

        /// <summary>
        /// True only between capturing the mouse for a lasso and the release or cancellation that
        /// clears it.
        /// </summary>
        private Boolean _isDragging;
        /// <summary>
        /// Press location in control coordinates; (-1, -1) marks that no press is pending, and the
        /// drag test is skipped when either coordinate is -1.
        /// </summary>
        private Point _dragStart;
        private GraphLassoAdorner _lassoAdorner;
        private TooltipControl _tooltipControl;

        /// <summary>
        /// Gets the point where the X and Y range intersect at the current value
        /// </summary>
        /// <param name="currentX">X component of the current location</param>
        /// <param name="currentY">Y component of the current location</param>
        /// <param name="minY">value that signifies the top of the graph range</param>
        /// /// <param name="maxY">value that signifies the bottom of the graph range</param>
        /// <param name="minX">value that signifies the left of the graph range</param>
        /// /// <param name="maxX">value that signifies the right of the graph range</param>
        /// <param name="xScale">The amount of pixels per X unit. Use Bitmap size to calculate.</param>
        /// <param name="yScale">The amount of pixels per Y unit. Use Bitmap size to calculate.</param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        protected System.Drawing.Point GetPoint(Single currentX, Single currentY, Double minY, Double maxY, Double minX, Double maxX, Double xScale, Double yScale)
		{
            // X grows left to right from minX, while Y is flipped so that maxY lands on pixel row
            // 0; e.g. minX 0, xScale 10, currentX 2.5 gives x 25, and maxY 100, yScale 2, currentY
            // 90 gives y 20.
            var x = (currentX - minX) * xScale;
            var y = (maxY - currentY) * yScale;
            // Math.Round rounds halves to even here, so 2.5 becomes 2 and 3.5 becomes 4.
            return new System.Drawing.Point((Int32)(Math.Round(x)), (Int32)(Math.Round(y)));
		}

        /// <summary>
        /// Draws a single point on the given bitmap
        /// </summary>
        /// <param name="bitmap">Bitmap to draw to</param>
        /// <param name="pt">Point to draw</param>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
		protected void DrawSelectionPoint(WriteableBitmap bitmap, System.Drawing.Point pt)
		{
            // Four outlines using every pairing of 8 and 9 for the two sizes overlap into a ring
            // thicker than a single outline.
            bitmap.DrawEllipseCentered(pt.X, pt.Y, 8, 8, SelectionColor);
            bitmap.DrawEllipseCentered(pt.X, pt.Y, 8, 9, SelectionColor);
            bitmap.DrawEllipseCentered(pt.X, pt.Y, 9, 8, SelectionColor);
            bitmap.DrawEllipseCentered(pt.X, pt.Y, 9, 9, SelectionColor);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        [SuppressMessage("ReSharper", "RedundantArgumentDefaultValue")]
        internal static void DrawDataPoint(WriteableBitmap bitmap, Rectangle bounds, Color color, Color? borderColor, ShapeManager.GraphShape shape)
        {
            BitmapShapeRenderer renderer = new BitmapShapeRenderer(bitmap);
            renderer.DrawShape(bounds, color, borderColor, shape);
        }
         /// <summary>
         /// Drawn data points used for hit testing.
         ///
         ///Each entry contains the following:
         ///    the data item the point belongs to
         ///    the bounds of the drawn shape
         ///    the location of the point
         /// </summary>
        protected readonly List<Tuple<T,Rectangle,System.Drawing.Point>> Locations = new List<Tuple<T, Rectangle, System.Drawing.Point>>();

        protected GraphControl()
        {
            // The tooltip is built once and reused; OnItemOver refills and reopens it on each
            // mouse move.
            _tooltipControl = new TooltipControl { PlacementTarget = this };
			ToolTip = _tooltipControl;
        }

        private GraphLassoAdorner LassoAdorner
        {
            get { return _lassoAdorner; }
            set
            {
                // The old adorner is removed from the adorner layer before the new one is added,
                // so only one lasso is shown; assigning null just removes it, and when no adorner
                // layer is found both steps do nothing.
                if (_lassoAdorner != null)
                {
                    AdornerLayer.GetAdornerLayer(this)?.Remove(_lassoAdorner);
                }

                _lassoAdorner = value;
                if (_lassoAdorner == null) return;
                AdornerLayer.GetAdornerLayer(this)?.Add(_lassoAdorner);
            }
        }
        
        protected virtual List<KeyValuePair<String, String>> GetTooltipInfo(Object data)
        {
            return null;
        }

        protected void OnItemOver(T item, Point position)
        {
            // Closing before updating means the tooltip is reopened with the new content, and it
            // stays closed when no item is near the pointer.
            _tooltipControl.IsOpen = false;

            _tooltipControl.Update(GetTooltipInfo(item));
            _tooltipControl.HorizontalOffset = 0;
            _tooltipControl.VerticalOffset = 0;
            _tooltipControl.IsOpen = item != null;
        }

		/// <summary>
		/// Called when the mouse leave the control.
		/// </summary>
		/// <param name="e">The event data.</param>

		protected override void OnMouseLeave(System.Windows.Input.MouseEventArgs e)
		{
			_tooltipControl.IsOpen = false;
		}

		/// <summary>
		/// Called when the mouse moves
		/// </summary>
		/// <param name="e">The event data.</param>
		protected override void OnMouseMove(System.Windows.Input.MouseEventArgs e)
        {
            T item;
            var currentPoint = e.GetPosition(this);
            Find(currentPoint, out item);
            OnItemOver(item, currentPoint);

            if (e.LeftButton == MouseButtonState.Pressed)
            {
                var currentDragPoint = e.GetPosition(this);
                if (!_isDragging)
                {
                    // The lasso starts only once the pointer has moved at least the system minimum
                    // drag distance on either axis from a recorded press; smaller moves still
                    // count as a click on release.
                    if ((_dragStart.X != -1 && _dragStart.Y != -1) && (Math.Abs(currentDragPoint.X - _dragStart.X) >= SystemParameters.MinimumHorizontalDragDistance 
                        || Math.Abs(currentDragPoint.Y - _dragStart.Y) >= SystemParameters.MinimumVerticalDragDistance))
                    {
                        // If the mouse cannot be captured, no drag starts and the test repeats on
                        // the next move.
                        if (CaptureMouse())
                        {
                            _isDragging = true;
                            LassoAdorner = new GraphLassoAdorner(this);
                            LassoAdorner.AddPoint(_dragStart);
                            LassoAdorner.AddPoint(currentDragPoint);
                        }
                    }
                }
                else if (LassoAdorner != null)
                {
                    LassoAdorner.AddPoint(currentDragPoint);
                }
            }
            else if (_isDragging)
            {
                // A drag still marked while the left button is up is cancelled here without
                // calling OnLassoCompleted.
                _isDragging = false;
                _dragStart = new Point(-1, -1);
                LassoAdorner = null;
                ReleaseMouseCapture();
            }

            base.OnMouseMove(e);
        }

		protected override void OnMouseLeftButtonDown(System.Windows.Input.MouseButtonEventArgs e)
        {
            _dragStart = e.GetPosition(this);
            base.OnMouseDown(e);
        }

		protected override void OnMouseLeftButtonUp(System.Windows.Input.MouseButtonEventArgs e)
        {
            if (_isDragging)
            {
                if (LassoAdorner != null)
                {
                    var geom = LassoAdorner.GetPath();
                    // The lasso's bounding box, widened by the pen, is a cheap pre-filter; only
                    // items whose drawn bounds overlap it get the exact path test.
                    var bounds = geom.GetRenderBounds(GraphLassoAdorner.LassoPen);
                    var items = new List<T>();
                    for (var i = 0; i < Locations.Count; i++)
                    {
                        var item = Locations[i];
                        var rect = item.Item2;
                        if (!Intersects(rect, bounds)) continue;
                        
                        var pt = item.Item3;
                        // FillContains treats the open lasso path as closed, and the tolerance
                        // lets points just outside its edge still count.
                        if (!geom.FillContains(new Point(pt.X, pt.Y), 5 /*threshold to "close previously drawn shapes"*/, ToleranceType.Absolute)) continue;
                        items.Add(item.Item1);
                    }
                    OnLassoCompleted(items);
                }
                _isDragging = false;
                _dragStart = new Point(-1, -1);
                LassoAdorner = null;
                ReleaseMouseCapture();
            }
            else
            {
                T result;
                // Without a drag, the release counts as a click on the nearest item; OnItemClicked
                // gets default(T) when nothing is within range.
                Find(e.GetPosition(this), out result);
                OnItemClicked(result);
                _dragStart = new Point(-1, -1);
            }
            base.OnMouseLeftButtonUp(e);
        }

        protected virtual void OnItemClicked(T item)
        {
        }

        protected abstract void OnLassoCompleted(List<T> lassoItems);

        /// <summary>
        /// Returns the item whose recorded point is nearest to p, comparing squared pixel distances
        /// from DistanceTo against a fixed cutoff. The list is walked from the end and only a
        /// strictly smaller distance replaces the current best, so on a tie the entry added last
        /// wins. An empty list, or a nearest point beyond the cutoff, yields false and default(T).
        /// p must be in the same coordinates as the points stored in Locations.
        /// </summary>
        public Boolean Find(Point p, out T item)
        {
            Tuple<T, Rectangle, System.Drawing.Point> closest = default(Tuple<T, Rectangle, System.Drawing.Point>);
            Double closestDistance = Double.MaxValue;
            for (Int32 i = Locations.Count - 1; i >= 0; i--)
            {
                var point = Locations[i];
                var distance = point.Item3.DistanceTo(p);
                if (!(distance < closestDistance)) continue;
                closest = point;
                closestDistance = distance;
            }
            if (closest != null && closestDistance <= 44.44444444444445)
            {
                item = closest.Item1;
                return true;
            }
            item = default(T);
            return false;
        }

        /// <summary>
        /// Strict comparisons mean rectangles that only share an edge do not intersect.
        /// </summary>
        private Boolean Intersects(Rectangle r, Rect rect)
        {
            return rect.X < r.X + r.Width && r.X < rect.X + rect.Width &&
                   rect.Y < r.Y + r.Height && r.Y < rect.Y + rect.Height;
        }
    }
}
