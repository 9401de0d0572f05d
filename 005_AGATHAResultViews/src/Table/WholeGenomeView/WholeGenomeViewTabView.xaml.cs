/*
 * Turns toolbar clicks, mouse drags, Ctrl+wheel and scroll events into changes of the view model's
 * current genomic location, highlighted ranges and frozen panel height. A drag goes through three
 * steps: MainGrid_MouseDown records the start pixel, scale and location; MainGrid_MouseMove
 * captures the mouse after more than 5 pixels of sideways movement and then either pans or updates
 * the mouse-over range; MainGrid_MouseUp applies the result, and ClearMouseDrag resets every drag
 * field. The two ScrollViewers found on load share one vertical scroll bar setting. Viewport width
 * changes resize the label, cytoband and background controls and recompute the full location with
 * a 50 pixel left margin.
 */
using DataAccess.Services;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using AGATHA_Resources;
using AGATHA_Resources.Helpers;
using AGATHA_ResultViews.WholeGenomeView;
using AGATHA_ResultViews.WholeGenomeView.Lib;

namespace AGATHA_ResultViews.Table.WholeGenomeView
{
    public partial class WholeGenomeViewTabView : UserControl
    {
        /// <summary>
        /// Passed to the print and save helpers.
        /// </summary>
        private readonly IDialogService _dialogService;

        /// <summary>
        /// Set while UpdateViewport runs from a scroll change, so a ScrollChanged raised by the
        /// width changes it makes is not handled again.
        /// </summary>
        private bool _handlingScrollChanged = false;
        /// <summary>
        /// Found when the tracks items control loads. The old handler is removed before it is
        /// replaced, so a repeated Loaded event does not subscribe twice.
        /// </summary>
        private ScrollViewer? _tracksScrollViewer = null;
        private ScrollViewer? _frozenPanelScrollViewer = null;
        /// <summary>
        /// Stops SyncScrollViewerVerticalScrollBarVisibility from re-entering itself, because
        /// changing a scroll bar's visibility can raise ScrollChanged, which calls it again.
        /// </summary>
        private bool _syncingScrollVisibility = false;

        public WholeGenomeViewTabView(IDialogService dialogService)
        {
            dialogService.ThrowIfNull(nameof(dialogService));
            _dialogService = dialogService!;
            InitializeComponent();
        }

        /// <summary>
        /// Null whenever DataContext is not this interface, so every handler checks for null.
        /// ZoomFit and Zoom cast to the concrete WholeGenomeViewTabVM instead.
        /// </summary>
        private IWholeGenomeViewTabVM? OwnDataContext => DataContext as IWholeGenomeViewTabVM;
        /// <summary>
        /// X pixel relative to BackgroundControl at mouse down. It is -1 when no drag is in
        /// progress.
        /// </summary>
        private double _startX = -1;
        /// <summary>
        /// Scale at mouse down, in pixels per base (lengths are multiplied by it to get pixels). It
        /// is -1 when idle, and MainGrid_MouseMove does nothing while it is not positive.
        /// </summary>
        private double _startScaleX = -1;
        /// <summary>
        /// True from an accepted mouse down until ClearMouseDrag runs.
        /// </summary>
        private bool _isMouseDown = false;
        /// <summary>
        /// View location at mouse down. Pan offsets are applied to it, and it is pushed to the undo
        /// list when a pan ends.
        /// </summary>
        private GenomicLocation _startLocation;
        /// <summary>
        /// Which button started the current drag.
        /// </summary>
        private enum WGVMouse
        {
            Left,
            Right,
            Middle,
            None
        }
        private WGVMouse _mouse = WGVMouse.None;

        /// <summary>
        /// What a drag does. Pan shifts the view, ZoomRect zooms to the selected range, Highlight
        /// adds the range to the highlights, Right selects a range and then shows the context menu,
        /// and None ignores mouse movement.
        /// </summary>
        private enum WGVMouseMode
        {
            ZoomRect,
            Highlight,
            Pan,
            Right,
            None
        }
        private WGVMouseMode _mouseMode = WGVMouseMode.None;

        /// <summary>
        /// Example: a width of 1,050 and a full genome length of 3,000,000,000 give 1,000/3e9
        /// pixels per base. The 50 pixel margin then equals 150,000,000 bases, so the new full
        /// location starts that far before the genome start. Widths of 50 or less still resize the
        /// controls but leave the locations unchanged.
        /// </summary>
        private void UpdateViewport(double viewportWidth, double viewportHeight)
        {
            var viewportWidthLocal = Math.Max(0, viewportWidth);

            var model = OwnDataContext;
            if (model != null && viewportWidthLocal > 50)
            {
                var location = model.Chromosomes.WGVFullLocation;
                // Checked before FullLocation is replaced, so a view showing everything keeps
                // showing everything after a resize while a zoomed view stays as it is.
                bool isAtFullLocation = model.FullLocation == model.CurrentLocation;

                double chromPixelLength = (viewportWidthLocal - 50) / location.Length;
                long innerPaddingByPixelLength = (long)(50 / chromPixelLength);
                var newLocation = new GenomicLocation(location.Start - innerPaddingByPixelLength, location.Stop);
                model.FullLocation = newLocation;
                
                if (isAtFullLocation)
                {
                    model.UpdateCurrentLocation(newLocation, false, false);
                }
            }

            // Each width is assigned only when it differs, which avoids setting the same value
            // again.
            if (BackgroundControl != null && Math.Abs(BackgroundControl.Width - viewportWidthLocal) > double.Epsilon)
            {
                BackgroundControl.Width = viewportWidthLocal;
            }
            if (AllChrLabelControl != null && Math.Abs(AllChrLabelControl.Width - viewportWidthLocal) > double.Epsilon)
            {
                AllChrLabelControl.Width = viewportWidthLocal;
            }
            if (ChrLabelControlTop != null && Math.Abs(ChrLabelControlTop.Width - viewportWidthLocal) > double.Epsilon)
            {
                ChrLabelControlTop.Width = viewportWidthLocal;
            }
            if (ChrLabelControlBottom != null && Math.Abs(ChrLabelControlBottom.Width - viewportWidthLocal) > double.Epsilon)
            {
                ChrLabelControlBottom.Width = viewportWidthLocal;
            }
            if (CytobandControl != null && Math.Abs(CytobandControl.Width - viewportWidthLocal) > double.Epsilon)
            {
                CytobandControl.Width = viewportWidthLocal;
            }
        }

        /// <summary>
        /// Resets the view to FullLocation, including the left padding added by UpdateViewport.
        /// </summary>
        private void ZoomFit()
        {
            var vm = this.DataContext as WholeGenomeViewTabVM;
            if (vm == null)
            {
                return;
            }
            vm.UpdateCurrentLocation(vm.FullLocation, true, true);
        }

        private void ZoomFit_Click(object sender, RoutedEventArgs e)
        {
            ZoomFit();
        }

        private void ZoomIn_Click(object sender, RoutedEventArgs e)
        {
            Zoom(true);
        }

        private void ZoomOut_Click(object sender, RoutedEventArgs e)
        {
            Zoom(false);
        }

        private void ScrollLeft_Click(object sender, RoutedEventArgs e)
        {
            ScrollLeftOrRight(true);
        }

        private void ScrollRight_Click(object sender, RoutedEventArgs e)
        {
            ScrollLeftOrRight(false);
        }

        /// <summary>
        /// Shifts the view by 10% of its length, at least 1 base, and clamps it at the FullLocation
        /// edges while keeping the length. Example: with length 1,000 the step is 100; moving left
        /// from Start 1,050 with a full start of 1,000 shortens the step to -50. At an edge the
        /// step becomes 0, but the update still runs.
        /// </summary>
        private void ScrollLeftOrRight(bool left)
        {
            var vm = OwnDataContext;
            if (vm == null)
            {
                return;
            }

            long hoffset = Math.Max((long)(vm.CurrentLocation.Length * 0.1), 1);
            if (left)
            {
                hoffset = -hoffset;
                if ((vm.CurrentLocation.Start + hoffset) < vm.FullLocation.Start)
                {
                    hoffset = vm.FullLocation.Start - vm.CurrentLocation.Start;
                }
            }
            else
            {
                if ((vm.CurrentLocation.Stop + hoffset) > vm.FullLocation.Stop)
                {
                    hoffset = vm.FullLocation.Stop - vm.CurrentLocation.Stop;
                }
            }
            vm.UpdateCurrentLocation(new GenomicLocation(vm.CurrentLocation.Start + hoffset,
                vm.CurrentLocation.Stop + hoffset), true, true);
        }

        /// <summary>
        /// Trims or extends 5% of the length at each end, at least 1 base. Example: 0–1,000 zooms
        /// in to 50–950 and zooms out to -50–1,050. Zooming out is not clamped to FullLocation
        /// here. A zoom-in that would leave start at or past end is dropped.
        /// </summary>
        private void Zoom(bool zoomIn)
        {
            var vm = this.DataContext as WholeGenomeViewTabVM;
            if (vm == null)
            {
                return;
            }

            long newStart = vm.CurrentLocation.Start;
            long newEnd = vm.CurrentLocation.Stop;

            long extraNucs = Math.Max((long)(vm.CurrentLocation.Length * 0.05), 1);
            if (zoomIn)
            {
                newStart += extraNucs;
                newEnd -= extraNucs;
            }
            else
            {
                newStart -= extraNucs;
                newEnd += extraNucs;
            }
            if (newStart >= newEnd)
            {
                return;
            }
            vm.UpdateCurrentLocation(new GenomicLocation(newStart, newEnd), true, true);
        }

        private void Print_Click(object sender, RoutedEventArgs e)
        {
            PrintHelper.Print(VisualControl, _dialogService, "Axiom Analysis Suite");
        }

        private void Save_Click(object sender, RoutedEventArgs e)
        {
            var miSaveAsImage = sender as MenuItem;
            if (miSaveAsImage == null)
            {
                return;
            }

            // The menu item's Tag is used as the file name given to the helper. It is null when
            // Tag is not a string.
            var tag = miSaveAsImage.Tag as string;
            var fileName = tag;
            SaveImageHelper.SaveImage(VisualControl, fileName, null, null, _dialogService);
        }

        private void CopyImage_Click(object sender, RoutedEventArgs e)
        {
            var miCopyImage = sender as MenuItem;
            if (miCopyImage == null)
            {
                return;
            }

            SaveImageHelper.CopyImageToClipboard(VisualControl, 150, null, null);
        }

        /// <summary>
        /// The event is marked handled first, so handlers further up the route do not also see the
        /// click. The view then zooms to the clicked chromosome when the source is a
        /// WGVChromosomeVM.
        /// </summary>
        private void AllChrLabelControl_ChromosomeMouseClicked(object sender, RoutedEventArgs e)
        {
            e.Handled = true;
            var vm = this.DataContext as IWholeGenomeViewTabVM;
            if (vm != null && e.OriginalSource is WGVChromosomeVM chrVM)
            {
                vm.UpdateCurrentLocation(chrVM.WGVLocation, true, true);
            }
        }

        /// <summary>
        /// Records the track whose context menu is opening, so menu commands act on it. It is null
        /// when the element's DataContext is not a WGVTrackVM, and it is cleared again in
        /// MainGridContextMenu_Closed.
        /// </summary>
        private void Track_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            var vm = OwnDataContext;
            var fe = sender as FrameworkElement;
            if (fe == null || vm == null)
            {
                return;
            }
            var track = fe.DataContext as WGVTrackVM;
            vm.ContextMenuTrack = track;
        }

        /// <summary>
        /// Preview handler, so the visual control takes keyboard focus before any child handles the
        /// press.
        /// </summary>
        private void VisualControl_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (VisualControl != null)
            {
                VisualControl.Focus();
            }
        }

        /// <summary>
        /// Loaded can fire more than once in WPF. The viewport is updated right away because no
        /// size-changing ScrollChanged may follow.
        /// </summary>
        private void WGVItemsControl_Loaded(object sender, RoutedEventArgs e)
        {
            var itemsControl = sender as FrameworkElement;
            if (itemsControl == null)
            {
                return;
            }
            if (_tracksScrollViewer != null)
            {
                _tracksScrollViewer.ScrollChanged -= WGVItemsControl_ScrollChanged;
            }
            _tracksScrollViewer = itemsControl.FindVisualChild<ScrollViewer>();
            if (_tracksScrollViewer != null)
            {
                _tracksScrollViewer.ScrollChanged += WGVItemsControl_ScrollChanged;
                UpdateViewport(_tracksScrollViewer.ViewportWidth, _tracksScrollViewer.ViewportHeight);
            }
        }

        private void WGVItemsControl_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            if (e == null)
            {
                return;
            }

            // Only viewport size changes recompute the viewport; plain scrolling skips it. Scroll
            // bar visibility is synced on every change.
            if (!_handlingScrollChanged &&
                (!(Math.Abs(e.ViewportWidthChange) < Double.Epsilon) ||
                 !(Math.Abs(e.ViewportHeightChange) < Double.Epsilon)))
            {
                _handlingScrollChanged = true;
                UpdateViewport(e.ViewportWidth, e.ViewportHeight);
                _handlingScrollChanged = false;
            }

            SyncScrollViewerVerticalScrollBarVisibility();
        }
        /// <summary>
        /// Same lookup as for the tracks viewer, but the frozen panel does not drive the viewport.
        /// </summary>
        private void FrozenPanelItemsControl_Loaded(object sender, RoutedEventArgs e)
        {
            var itemsControl = sender as FrameworkElement;
            if (itemsControl == null)
            {
                return;
            }
            if (_frozenPanelScrollViewer != null)
            {
                _frozenPanelScrollViewer.ScrollChanged -= FrozenPanel_ScrollChanged;
            }
            _frozenPanelScrollViewer = itemsControl.FindVisualChild<ScrollViewer>();
            if (_frozenPanelScrollViewer != null)
            {
                _frozenPanelScrollViewer.ScrollChanged += FrozenPanel_ScrollChanged;
            }
        }

        /// <summary>
        /// One-shot fit after RequestToUpdateFrozenPanelHeightAutomatically. The frozen panel
        /// becomes its content extent plus 1 pixel when its height is absolute and either at least
        /// the extent or the extent plus 1 is at most 150. Example: height 200 and extent 80 give
        /// 81; height 100 and extent 300 stay unchanged. The flag is cleared before the view model
        /// check, so a missing view model still uses up the request.
        /// </summary>
        private void FrozenPanel_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            SyncScrollViewerVerticalScrollBarVisibility();

            // Set frozen panel height to its extent height when loaded.
            if (_updateFrozenPanelHeightAutomatically)
            {
                _updateFrozenPanelHeightAutomatically = false;

                var vmNu = OwnDataContext;
                if (vmNu == null)
                {
                    return;
                }
                if (vmNu.FrozenPanelHeight.IsAbsolute && (vmNu.FrozenPanelHeight.Value >= e.ExtentHeight || e.ExtentHeight + 1 <= 150))
                {
                    vmNu.FrozenPanelHeight = new GridLength(e.ExtentHeight + 1);
                }
            }
        }

        /// <summary>
        /// Both viewers show the vertical bar if either one needs it, and both disable it
        /// otherwise, so the two panes switch together. Nothing happens until both viewers have
        /// been found.
        /// </summary>
        private void SyncScrollViewerVerticalScrollBarVisibility()
        {
            if (_syncingScrollVisibility || _frozenPanelScrollViewer == null || _tracksScrollViewer == null)
            {
                return;
            }
            _syncingScrollVisibility = true;
            bool frozenPanelNeedsVerticalScroll = _frozenPanelScrollViewer.ExtentHeight > _frozenPanelScrollViewer.ViewportHeight;
            bool tracksNeedVerticalScroll = _tracksScrollViewer.ExtentHeight > _tracksScrollViewer.ViewportHeight;
            ScrollBarVisibility visibility = frozenPanelNeedsVerticalScroll || tracksNeedVerticalScroll
                ? ScrollBarVisibility.Visible
                : ScrollBarVisibility.Disabled;
            if (_frozenPanelScrollViewer.VerticalScrollBarVisibility != visibility)
            {
                _frozenPanelScrollViewer.VerticalScrollBarVisibility = visibility;
            }
            if (_tracksScrollViewer.VerticalScrollBarVisibility != visibility)
            {
                _tracksScrollViewer.VerticalScrollBarVisibility = visibility;
            }
            _syncingScrollVisibility = false;
        }

        /// <summary>
        /// Only height changes matter, because only the frozen panel height is capped against the
        /// grid.
        /// </summary>
        private void MainGrid_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (e.HeightChanged)
            {
                CapFrozenPanelHeight();
            }
        }
        /// <summary>
        /// Clears the temporary mouse-over range and the context track once the menu is gone.
        /// </summary>
        private void MainGridContextMenu_Closed(object sender, RoutedEventArgs e)
        {
            var vm = OwnDataContext;
            if (vm != null)
            {
                vm.HighlightedRegion.MouseOverLocation = new GenomicLocation();
                vm.ContextMenuTrack = null;
            }
        }

        /// <summary>
        /// A press starts a drag only when no drag is active, it lands inside BackgroundControl,
        /// and the width and scale are positive. A right press selects Right mode. A middle press
        /// always pans. A left press pans if panning is enabled, otherwise uses ZoomRect if that is
        /// enabled, otherwise None.
        /// </summary>
        private void MainGrid_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (BackgroundControl == null || MainGrid == null)
            {
                return;
            }
            Point mouseLocation = e.GetPosition(BackgroundControl);
            if (!_isMouseDown &&
                mouseLocation.X >= 0 && mouseLocation.X < BackgroundControl.ActualWidth &&
                mouseLocation.Y >= 0 && mouseLocation.Y < BackgroundControl.ActualHeight)
            {
                int viewportWidth = (int)BackgroundControl.ActualWidth;
                if (viewportWidth > 0)
                {
                    var vm = OwnDataContext;
                    if (vm != null)
                    {
                        double scaleX = vm.CurrentLocation.GetWGVScaleX(viewportWidth);
                        if (scaleX > 0)
                        {
                            _isMouseDown = true;
                            _startX = mouseLocation.X;
                            _startScaleX = scaleX;
                            _startLocation = vm.CurrentLocation;
                            // Clears any range left over from an earlier selection.
                            vm.HighlightedRegion.MouseOverLocation = new GenomicLocation();

                            if (e.RightButton == MouseButtonState.Pressed)
                            {
                                _mouse = WGVMouse.Right;
                                _mouseMode = WGVMouseMode.Right;
                            }
                            else if (e.MiddleButton == MouseButtonState.Pressed)
                            {
                                _mouse = WGVMouse.Middle;
                                _mouseMode = WGVMouseMode.Pan;
                            }
                            else
                            {
                                _mouse = WGVMouse.Left;
                                if (vm.PanningEnabled)
                                {
                                    _mouseMode = WGVMouseMode.Pan;
                                }
                                else if (vm.ZoomRectEnabled)
                                {
                                    _mouseMode = WGVMouseMode.ZoomRect;
                                }
                                else
                                {
                                    _mouseMode = WGVMouseMode.None;
                                }
                            }
                            e.Handled = true;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Converts the start pixel and the current pixel to bases using the scale at mouse down,
        /// orders them, and clamps them to the view. Example: scale 0.01, start pixel 100, current
        /// pixel 40 and view start 5,000 give 15,000 and 9,000, which are swapped to 9,000–15,000.
        /// </summary>
        private void SetMouseOverLocation(double currentPointX, IWholeGenomeViewTabVM vm)
        {
            if (currentPointX > BackgroundControl.ActualWidth)
            {
                currentPointX = BackgroundControl.ActualWidth;
            }
            if (currentPointX < 0)
            {
                currentPointX = 0;
            }

            var horPixels = _startX / _startScaleX;
            var pointX = (long)horPixels + vm.CurrentLocation.Start;
            var horPixels2 = currentPointX / _startScaleX;
            var pointX2 = (long)horPixels2 + vm.CurrentLocation.Start;
            if (pointX > pointX2)
            {
                (pointX2, pointX) = (pointX, pointX2);
            }
            if (pointX < vm.CurrentLocation.Start)
            {
                pointX = vm.CurrentLocation.Start;
            }
            if (pointX > vm.CurrentLocation.Stop)
            {
                pointX = vm.CurrentLocation.Stop;
            }
            if (pointX2 < vm.CurrentLocation.Start)
            {
                pointX2 = vm.CurrentLocation.Start;
            }
            if (pointX2 > vm.CurrentLocation.Stop)
            {
                pointX2 = vm.CurrentLocation.Stop;
            }
            vm.HighlightedRegion.MouseOverLocation = new GenomicLocation(pointX, pointX2);
        }

        private void MainGrid_MouseMove(object sender, MouseEventArgs e)
        {
            if (!_isMouseDown || BackgroundControl == null || MainGrid == null || _mouseMode == WGVMouseMode.None)
            {
                return;
            }

            // All buttons being up means the release was missed, so the drag ends here.
            if (e.LeftButton == MouseButtonState.Released &&
                e.RightButton == MouseButtonState.Released &&
                e.MiddleButton == MouseButtonState.Released)
            {
                ClearMouseDrag();
                return;
            }

            // The mouse is captured only after more than 5 pixels of sideways movement, so a plain
            // click never drags. After capture, movement outside the grid is still tracked.
            bool capturedMouseLocal = MainGrid.IsMouseCaptured;
            if (!capturedMouseLocal)
            {
                Point mouseLocation = e.GetPosition(BackgroundControl);
                if (Math.Abs(mouseLocation.X - _startX) > 5)
                {
                    capturedMouseLocal = MainGrid.CaptureMouse();
                }
            }
            if (!capturedMouseLocal)
            {
                return;
            }

            var vm = OwnDataContext;
            if (vm == null || _startScaleX <= 0)
            {
                return;
            }

            Point currentPoint = e.GetPosition(BackgroundControl);
            if (_mouseMode == WGVMouseMode.Pan)
            {
                // Panning mouse mode.
                var panningHorPixel = (long)((_startX - currentPoint.X) / _startScaleX);
                vm.UpdateCurrentLocation(new GenomicLocation(_startLocation.Start + panningHorPixel,
                    _startLocation.Stop + panningHorPixel), false, false);
            }
            else if (_mouseMode == WGVMouseMode.ZoomRect ||
                _mouseMode == WGVMouseMode.Highlight ||
                _mouseMode == WGVMouseMode.Right)
            {
                SetMouseOverLocation(currentPoint.X, vm);
            }
        }

        private void MainGrid_MouseUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (VisualControl != null)
                {
                    VisualControl.Focus();
                }

                if (BackgroundControl == null || MainGrid == null)
                {
                    return;
                }

                // Releasing the right button during a left drag turns the drag into a Right
                // selection that ends with a context menu.
                if (e.ChangedButton == MouseButton.Right && _mouse == WGVMouse.Left)
                {
                    _mouseMode = WGVMouseMode.Right;
                }

                var vm = OwnDataContext;
                if (_mouseMode == WGVMouseMode.None || !_isMouseDown || vm == null)
                {
                    return;
                }

                if (_mouseMode == WGVMouseMode.Pan)
                {
                    // The location from before the pan is pushed once when the pan ends, rather
                    // than on every move.
                    vm.AddToUndoLocation(_startLocation);
                    vm.UpdateSearchTextBoxWithCurrentCoordinates();
                    // Set e.Handled to stop the context menu from appearing.
                    if (e.ChangedButton != MouseButton.Right)
                    {
                        e.Handled = true;
                    }
                    return;
                }

                // A click without a selected range ends here and leaves the event unhandled.
                if (vm.HighlightedRegion.MouseOverLocation.Length <= 0)
                {
                    ClearMouseDrag();
                    // Set e.Handled to false to allow the context menu to appear.
                    e.Handled = false;
                    return;
                }

                int viewportWidth = (int)BackgroundControl.ActualWidth;
                int viewportHeight = (int)BackgroundControl.ActualHeight;
                if (viewportWidth <= 0 || viewportHeight <= 0)
                {
                    return;
                }

                double scaleX = vm.CurrentLocation.GetWGVScaleX(viewportWidth);
                if (scaleX <= 0)
                {
                    return;
                }

                var currentPointLocation = vm.HighlightedRegion.MouseOverLocation;
                // Example: a 400 base range at 0.01 pixels per base spans 4 pixels, and ranges of
                // 5 pixels or less are ignored.
                double currentPointScreenLength = currentPointLocation.Length * scaleX;
                if (currentPointScreenLength <= 5)
                {
                    return;
                }

                if (_mouseMode == WGVMouseMode.ZoomRect)
                {
                    vm.UpdateCurrentLocation(currentPointLocation, true, true);
                    e.Handled = true;
                }
                else if (_mouseMode == WGVMouseMode.Highlight)
                {
                    vm.HighlightedRegion.Add(currentPointLocation);
                    e.Handled = true;
                }
                else if (_mouseMode == WGVMouseMode.Right)
                {
                    // ClearMouseDrag clears MouseOverLocation, so the saved range is put back
                    // afterwards. Because _isMouseDown is then false, the ClearMouseDrag call in
                    // finally returns early and keeps that range.
                    ClearMouseDrag();
                    Point toolTipPosition = e.GetPosition(BackgroundControl);
                    // When the release is inside the control, the grid's own context menu opens.
                    // When it is outside, which is possible while the mouse is captured, the menu
                    // is opened explicitly with this DataContext.
                    if (toolTipPosition.X >= 0 && toolTipPosition.X < BackgroundControl.ActualWidth &&
                        toolTipPosition.Y >= 0 && toolTipPosition.Y < BackgroundControl.ActualHeight)
                    {
                        vm.HighlightedRegion.MouseOverLocation = currentPointLocation;
                        // Set e.Handled to false to allow the context menu to appear.
                        e.Handled = false;
                        return;
                    }
                    MainGrid.ContextMenu.DataContext = DataContext;
                    MainGrid.ContextMenu.IsOpen = true;
                    vm.HighlightedRegion.MouseOverLocation = currentPointLocation;
                    e.Handled = true;
                }
            }
            finally
            {
                // Resets the drag on every return path above.
                ClearMouseDrag();
            }
        }

        /// <summary>
        /// Does nothing when no drag is active, which also keeps any value restored after an
        /// earlier call. Otherwise it resets every drag field, clears the mouse-over range and
        /// releases capture.
        /// </summary>
        private void ClearMouseDrag()
        {
            if (!_isMouseDown)
            {
                return;
            }
            _isMouseDown = false;
            _startX = -1;
            _startLocation = new GenomicLocation();
            _startScaleX = -1;
            _mouseMode = WGVMouseMode.None;
            _mouse = WGVMouse.None;

            var vm = OwnDataContext;
            if (vm != null)
            {
                vm.HighlightedRegion.MouseOverLocation = new GenomicLocation();
            }
            if (MainGrid != null && MainGrid.IsMouseCaptured)
            {
                MainGrid.ReleaseMouseCapture();
            }
        }

        /// <summary>
        /// Ending the drag here stops a later MainGrid_MouseMove from acting on a stale drag.
        /// </summary>
        private void MainGrid_LostMouseCapture(object sender, MouseEventArgs e)
        {
            if (_isMouseDown)
            {
                // This handles the case where the user presses the mouse button down on the application
                // but then moves outside of the app and releases the mouse button.
                e.Handled = true;
                ClearMouseDrag();
            }
        }

        /// <summary>
        /// When a virtualized track container is recycled, its track's cache is cleared.
        /// </summary>
        private void WGVItemsControl_CleanUpVirtualizedItem(object sender, CleanUpVirtualizedItemEventArgs e)
        {
            var track = e?.Value as WGVTrackVM;
            if (track != null)
            {
                track.ClearCache();
            }
        }

        /// <summary>
        /// One-shot request, used up by the next FrozenPanel_ScrollChanged.
        /// </summary>
        private bool _updateFrozenPanelHeightAutomatically = false;
        public void RequestToUpdateFrozenPanelHeightAutomatically()
        {
            _updateFrozenPanelHeightAutomatically = true;
        }

        /// <summary>
        /// Ctrl+wheel zooms in for a positive or zero delta and out for a negative one. Without
        /// Ctrl the event stays unhandled, so normal scrolling applies.
        /// </summary>
        private void TracksItemsControl_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (ResourcesUtils.IsControlPressed)
            {
                Zoom(e.Delta >= 0);
                e.Handled = true;
            }
        }

        private void GridSplitter_DragDelta(object sender, System.Windows.Controls.Primitives.DragDeltaEventArgs e)
        {
            // Marking the drag handled when the height was capped stops the splitter from applying
            // it.
            if (CapFrozenPanelHeight())
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// Needs exactly three rows in GraphGrid. When the first row is taller than the grid height
        /// minus 10, the height becomes that value with a minimum of 10. Example: a grid of 300 and
        /// a row of 320 give 290. Returns true only when the height was capped.
        /// </summary>
        private bool CapFrozenPanelHeight()
        {
            var vm = OwnDataContext;
            if (vm == null || MainGrid == null || GraphGrid == null || GraphGrid.RowDefinitions.Count != 3)
            {
                return false;
            }
            if (GraphGrid.RowDefinitions[0].Height.Value > MainGrid.ActualHeight - 10)
            {
                vm.FrozenPanelHeight = new GridLength(Math.Max(10, MainGrid.ActualHeight - 10), GridUnitType.Pixel);
                return true;
            }
            return false;
        }
    }
}
