/*
 * A WPF track control where the user either clicks an item or drags across a genomic range,
 * reporting both through a WGVSelectableTrackVM<T> DataContext. A left press only records the
 * start pixel, scale and location. Mouse moves capture the mouse once the pointer has travelled
 * more than 4 pixels, then turn the pixel span into a genomic range held in MouseOverLocation,
 * which OnDrawOtherContents highlights. The left release sends that range to SelectRegion, or for
 * a plain click hit-tests an item and sends it to SelectItem. ClearMouseDrag resets the drag from
 * every ending path.
 */
using AGATHA_ResultViews.WholeGenomeView.Lib.Other;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using AGATHA_ResultViews.WholeGenomeView.Lib;
using DataAccess;
using AGATHA_ResultViews.WholeGenomeView.Lib.Graph;
using AGATHA_Resources;

namespace AGATHA_ResultViews.WholeGenomeView
{
    public class WGVSelectableTrackControl<T> : WGVSelectableTrackControl where T : class
    {
        /// <summary>
        /// Fill and outline of the highlight drawn over MouseOverLocation during a drag.
        /// </summary>
        public readonly Brush MouseOverRectBrush = ResourcesUtils.ToBrush(ResourcesUtils.GetAlphaColor(Colors.Yellow, 0.3));
        public readonly Pen MouveOverRectPen = ResourcesUtils.ToPen(ResourcesUtils.ToBrush(ResourcesUtils.GetAlphaColor(Colors.Blue, 0.7)), 1d);

        /// <summary>
        /// Holds -1 while no drag is in progress.
        /// </summary>
        public double _startX = -1;

        private bool _isMouseDown = false;
        private double _startScaleX = -1;
        private GenomicLocation _startLocation = default(GenomicLocation);

        private readonly TupleGraphToolTip _toolTip;

        /// <summary>
        /// Relative placement makes the tooltip offsets set in SetToolTip measure from this
        /// control's top-left corner.
        /// </summary>
        public WGVSelectableTrackControl()
        {
            Background = ResourcesUtils.ToBrush(ResourcesUtils.GetAlphaColor(Colors.Gray, 0.08));

            _toolTip = new TupleGraphToolTip();
            _toolTip.Placement = System.Windows.Controls.Primitives.PlacementMode.Relative;
            _toolTip.PlacementTarget = this;
            _toolTip.SetBackground(ResourcesUtils.ToBrush(ResourcesUtils.GetAlphaColor(Colors.WhiteSmoke, 0.9)));
            ToolTip = _toolTip;

            // A very long show duration and zero delays make the tooltip appear at once and stay
            // while the pointer rests on an item.
            SetValue(ToolTipService.ShowDurationProperty, 9999999);
            SetValue(ToolTipService.BetweenShowDelayProperty, 0);
            SetValue(ToolTipService.InitialShowDelayProperty, 0);
        }

        /// <summary>
        /// The range is drawn only while it is non-empty and the current scale is positive.
        /// </summary>
        protected override void OnDrawOtherContents(DrawingContext drawingContext, int width, int height)
        {
            if (DataContext is WGVSelectableTrackVM<T> dataContext)
            {
                if (dataContext.MouseOverLocation.Length > 0)
                {
                    var location = Location;
                    double scaleX = location.GetScaleX(width);
                    if (scaleX > 0)
                    {
                        WGVBackgroundControl.DrawLocationRect(drawingContext, location, dataContext.MouseOverLocation, scaleX, MouseOverRectBrush, MouveOverRectPen, width, height);
                    }
                }
            }

            base.OnDrawOtherContents(drawingContext, width, height);
        }

        /// <summary>
        /// Marking ToolTipOpening handled stops WPF's tooltip service from opening the tooltip on
        /// its own, so it opens only when SetToolTip sets IsOpen.
        /// </summary>
        protected override void OnToolTipOpening(ToolTipEventArgs e)
        {
            e.Handled = true;
            base.OnToolTipOpening(e);
        }

        /// <summary>
        /// Ignored when left-mouse handling is off, the control has no size, the DataContext is not
        /// the matching view model, the press is outside the control, or the scale is not positive.
        /// Without capture at this point, a press that never moves stays a click, and the release
        /// takes the item-selection branch.
        /// </summary>
        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            if (!HandleLeftMouse) return;

            var size = RenderSize;
            int width = (int)size.Width;
            int height = (int)size.Height;
            if (width <= 0 || height <= 0 || DataContext is not WGVSelectableTrackVM<T> viewModel)
                return;

            // Mouse position
            Point position = e.GetPosition(this);
            if (position.X < 0 || position.X >= width || position.Y < 0 || position.Y > height)
                return;

            var location = Location;
            double scaleX = location.GetScaleX(width);
            if (scaleX <= 0)
                return;

            // Starting drag
            _isMouseDown = true;

            // These start values fix the pixel-to-genome mapping for the whole drag, so a change
            // of Location during the drag does not shift the range.
            _startX = position.X;
            _startScaleX = scaleX;
            _startLocation = location;
            // Don't use CaptureMouse() just yet!

            // Reset mouse over location
            viewModel.MouseOverLocation = default;

            // Handling the press stops it bubbling to parent controls.
            e.Handled = true;
        }

        /// <summary>
        /// Shows the tooltip for the item under the pointer, or clears it and the view model's
        /// cached tooltip data. Any exception is swallowed, so a failing lookup never breaks mouse
        /// handling.
        /// </summary>
        private void SetToolTip(MouseEventArgs e)
        {
            if (!ShowToolTip) return;

            try
            {
                if (DataContext is not WGVSelectableTrackVM<T> dataContext)
                    return;

                bool shouldNoToolTip = true;
                // No tooltip is shown while any button is held, so a drag always clears it.
                if (e.LeftButton != MouseButtonState.Pressed && e.RightButton != MouseButtonState.Pressed && e.MiddleButton != MouseButtonState.Pressed)
                {
                    var size = RenderSize;
                    int width = (int)size.Width;
                    int height = (int)size.Height;

                    // Rendering parameters
                    if (width <= 0 || height <= 0) return;
                    var location = Location;
                    double scaleX = location.GetScaleX(width);
                    if (scaleX <= 0) return;

                    // Mouse position
                    Point position = e.GetPosition(this);
                    int closestX = Utils.FastRound(position.X);
                    int closestY = Utils.FastRound(position.Y);
                    if (closestX < 0 || closestX >= width || closestY < 0 || closestY > height)
                        return;

                    // Get bar info (not interval info)
                    var itemInfo = dataContext.GetSelectedItemInfo(closestX, closestY);
                    // An item with null Data counts as no item, so no tooltip is shown for it.
                    if (itemInfo != null && itemInfo.Data != null)
                    {
                        var toolTipInfos = dataContext.GetToolTipInfos(itemInfo.Data);
                        if (toolTipInfos != null)
                        {
                            _toolTip.SetData(toolTipInfos);
                            // The offsets move the tooltip right of and below the cursor, keeping
                            // it out from under the pointer.
                            _toolTip.HorizontalOffset = position.X + 6;
                            _toolTip.VerticalOffset = position.Y + 20;

                            _toolTip.IsOpen = true;
                            shouldNoToolTip = false;
                        }
                    }
                }

                // Reached when a button is held, no item is hit, or no tooltip data came back. The
                // early returns above skip this step.
                if (shouldNoToolTip)
                {
                    dataContext.ClearLastToolTipInfo();
                    ClearTooltip();
                }
            }
            catch { /* Oh well */ }
        }

        /// <summary>
        /// The tooltip is updated on every move; the drag logic runs only after a left press on
        /// this control.
        /// </summary>
        protected override void OnMouseMove(MouseEventArgs e)
        {
            SetToolTip(e);

            if (!_isMouseDown || !HandleLeftMouse) return;

            if (e.LeftButton == MouseButtonState.Released && e.RightButton == MouseButtonState.Released && e.MiddleButton == MouseButtonState.Released)
            {
                ClearMouseDrag(); // Mouse up may be missed outside the window for example
                return;
            }

            bool isCaptured = IsMouseCaptured;
            if (!isCaptured)
            {
                var position = e.GetPosition(this);
                // Example: a press at X=100 stays a click at X=103 but starts a drag at X=105.
                // Only horizontal movement counts.
                if (Math.Abs(position.X - _startX) > 4d) // User has moved enough
                {
                    isCaptured = CaptureMouse();
                }
            }

            if (!isCaptured) return;

            Point p = e.GetPosition(this);
            // Uses the scale stored at the press rather than the current one, so both ends of the
            // range share one mapping.
            SetMouseOverLocation(p.X, (int)ActualWidth, DataContext as WGVSelectableTrackVM<T>, _startScaleX);

            base.OnMouseMove(e);
        }

        /// <summary>
        /// Clamps the pixel to the control width and converts both ends with the stored scale and
        /// start. The ends are swapped into order, then clamped to the start location. Example:
        /// start 1000, scale 0.5, _startX 50 and pointer 20 give 1100 and 1040, stored as
        /// 1040..1100.
        /// </summary>
        private void SetMouseOverLocation(double currentPointX, int width, WGVSelectableTrackVM<T> vm, double scaleX)
        {
            if (currentPointX > width) currentPointX = width;
            if (currentPointX < 0) currentPointX = 0;

            long startGenomeLoc = (long)(_startX / _startScaleX) + _startLocation.Start;
            long currentGenomeLoc = (long)(currentPointX / _startScaleX) + _startLocation.Start;
            if (startGenomeLoc > currentGenomeLoc)
            {
                long temp = startGenomeLoc;
                startGenomeLoc = currentGenomeLoc;
                currentGenomeLoc = temp;
            }

            if (startGenomeLoc < _startLocation.Start) startGenomeLoc = _startLocation.Start;
            if (startGenomeLoc > _startLocation.Stop) startGenomeLoc = _startLocation.Stop;
            if (currentGenomeLoc < _startLocation.Start) currentGenomeLoc = _startLocation.Start;
            if (currentGenomeLoc > _startLocation.Stop) currentGenomeLoc = _startLocation.Stop;

            vm.MouseOverLocation = new GenomicLocation(startGenomeLoc, currentGenomeLoc);
        }

        /// <summary>
        /// The finally block ends the drag whatever path is taken, including the early returns.
        /// </summary>
        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            try
            {
                if (!HandleLeftMouse) return;

                var mouseOverLocation = DataContext as WGVSelectableTrackVM<T>;

                var size = RenderSize;
                int width = (int)size.Width;
                int height = (int)size.Height;
                if (width <= 0 || height <= 0 || mouseOverLocation == null)
                    return;

                var location = Location;
                double scaleX = location.GetScaleX(width);
                if (scaleX <= 0)
                    return;

                e.Handled = true; // If we don't handle it, the event may be passed to upper controls and we don't want it to go up

                // A drag counts only if the mouse was actually captured; otherwise the release is
                // treated as a click.
                if (_isMouseDown && IsMouseCaptured)
                {
                    var selectedRegion = mouseOverLocation.MouseOverLocation;
                    // A range that covers no width, such as a drag that ended back at its start,
                    // selects nothing.
                    if (selectedRegion.Length * scaleX <= 0)
                    {
                        return;
                    }
                    // ClearMouseDrag resets MouseOverLocation to default, which is why the range
                    // was copied to selectedRegion first.
                    ClearMouseDrag();
                    mouseOverLocation.SelectRegion(selectedRegion);
                }
                else
                {
                    // Mouse position
                    Point position = e.GetPosition(this);
                    int closestX = Utils.FastRound(position.X);
                    int closestY = Utils.FastRound(position.Y);
                    if (closestX < 0 || closestX >= width || closestY < 0 || closestY > height)
                        return;

                    // Data may be null here and is passed to SelectItem unchanged.
                    var itemInfo = mouseOverLocation.GetSelectedItemInfo(closestX, closestY);
                    if (itemInfo != null)
                    {
                        mouseOverLocation.SelectItem(itemInfo.Data);
                    }
                }
            }
            finally
            {
                ClearMouseDrag();
            }
        }

        /// <summary>
        /// A right click also selects the item under the pointer, but only when it is not already
        /// selected, so the current selection stays as it is. This path ignores HandleLeftMouse.
        /// </summary>
        protected override void OnMouseRightButtonUp(MouseButtonEventArgs e)
        {
            try
            {
                var mouseOverLocation = DataContext as WGVSelectableTrackVM<T>;

                var size = RenderSize;
                int width = (int)size.Width;
                int height = (int)size.Height;
                if (width <= 0 || height <= 0 || mouseOverLocation == null)
                    return;

                var location = Location;
                double scaleX = location.GetScaleX(width);
                if (scaleX <= 0)
                    return;

                // Mouse position
                Point position = e.GetPosition(this);
                int closestX = Utils.FastRound(position.X);
                int closestY = Utils.FastRound(position.Y);
                if (closestX < 0 || closestX >= width || closestY < 0 || closestY > height)
                    return;

                var itemInfo = mouseOverLocation.GetSelectedItemInfo(closestX, closestY);
                if (itemInfo != null)
                {
                    if (!mouseOverLocation.IsItemSelected(itemInfo.Data))
                    {
                        mouseOverLocation.SelectItem(itemInfo.Data);
                    }
                }
            }
            finally
            {
                ClearMouseDrag();
            }
        }

        /// <summary>
        /// Leaving the control closes the tooltip and drops the cached tooltip data, so re-entering
        /// over the same item rebuilds it.
        /// </summary>
        protected override void OnMouseLeave(MouseEventArgs e)
        {
            if (DataContext is WGVSelectableTrackVM<T> dataContext)
            {
                dataContext.ClearLastToolTipInfo();
            }

            ClearTooltip();

            base.OnMouseLeave(e);
        }

        private void ClearTooltip()
        {
            // Clear the tooltip
            if (_toolTip.IsOpen)
            {
                _toolTip.IsOpen = false;
            }

            // Clearing the data as well as closing leaves no stale rows behind for the next
            // opening.
            _toolTip.SetData(null);
        }

        /// <summary>
        /// Capture can be lost to another window or control mid-drag; the drag is then abandoned
        /// without selecting.
        /// </summary>
        protected override void OnLostMouseCapture(MouseEventArgs e)
        {
            if (_isMouseDown)
            {
                e.Handled = true;
                ClearMouseDrag();
            }

            base.OnLostMouseCapture(e);
        }

        private void ClearMouseDrag()
        {
            // The guard makes repeated calls harmless, since several paths may end the same drag.
            if (!_isMouseDown) return;

            // Clear mouse drag
            _isMouseDown = false;
            _startX = -1d;
            _startLocation = default(GenomicLocation);
            _startScaleX = -1d;

            // Clear last mouse position
            if (DataContext is WGVSelectableTrackVM<T> dataContext)
            {
                dataContext.MouseOverLocation = default;
            }

            // Done
            if (IsMouseCaptured)
            {
                // Releasing capture raises LostMouseCapture, but _isMouseDown is already false, so
                // OnLostMouseCapture does not run the cleanup again.
                ReleaseMouseCapture();
            }
        }
    }

    /// <summary>
    /// The non-generic base holds the two switches. HandleLeftMouse, true by default, gates
    /// left-button selection and dragging. ShowToolTip, true by default, gates SetToolTip.
    /// </summary>
    public class WGVSelectableTrackControl : WGVTrackControl
    {
        public bool HandleLeftMouse
        {
            get { return (bool)GetValue(HandleLeftMouseProperty); }
            set { SetValue(HandleLeftMouseProperty, value); }
        }

        public static readonly DependencyProperty HandleLeftMouseProperty =
            DependencyProperty.Register("HandleLeftMouse", typeof(bool), typeof(WGVSelectableTrackControl),
            new PropertyMetadata(true));

        /// <summary>
        /// Static accessors for the same property, so it can be read or set on any UIElement, for
        /// example from a style or a parent.
        /// </summary>
        public static bool GetHandleLeftMouse(UIElement target)
        {
            return (bool)target.GetValue(HandleLeftMouseProperty);
        }

        public static void SetHandleLeftMouse(UIElement target, bool value)
        {
            target.SetValue(HandleLeftMouseProperty, value);
        }

        public bool ShowToolTip
        {
            get { return (bool)GetValue(ShowToolTipProperty); }
            set { SetValue(ShowToolTipProperty, value); }
        }

        public static readonly DependencyProperty ShowToolTipProperty =
            DependencyProperty.Register("ShowToolTip", typeof(bool), typeof(WGVSelectableTrackControl),
            new FrameworkPropertyMetadata(true));
    }
}
