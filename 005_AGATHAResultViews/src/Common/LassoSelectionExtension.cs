/*
 * Turns mouse input on a control into either a lasso selection or a single point click. A left
 * press records the start point. Moving with the button held past the system drag distance
 * captures the mouse and starts an adorner that collects the path, and releasing raises
 * LassoCompleted with that path. A release without a drag raises PointClicked instead. When
 * SelectionArea is set, both results are shifted by its top-left, and a start of (-1,-1) marks
 * that no press is pending.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using AGATHA_ResultViews.CommonEventArgs;
using AGATHA_ResultViews.Graph;
using AGATHA_Resources;

namespace AGATHA_ResultViews.Common
{
    public class LassoSelectionExtension
    {
        private readonly Control _targetControl;

        private bool _isDragging;
        private Point _dragStart;
        private GraphLassoAdorner _lassoAdorner;
        
        /// <summary>
        /// Setting this detaches the previous adorner before attaching the new one, so assigning
        /// null just removes the current lasso from view.
        /// </summary>
        private GraphLassoAdorner LassoAdorner { 
            get => _lassoAdorner; 
            set
            {
                RemoveAdorner();
                _lassoAdorner = value;
                ApplyNewAdorner();
            }
        }

        public Rect? SelectionArea { get; set; } = null;

        private void ApplyNewAdorner()
        {
            //Add new adorner if not null
            if (_lassoAdorner == null) return;
            // GetAdornerLayer returns null when no adorner layer sits above the control; in that
            // case the adorner is simply not shown.
            AdornerLayer aly = AdornerLayer.GetAdornerLayer(_targetControl);
            aly?.Add(_lassoAdorner);
        }

        private void RemoveAdorner()
        {
            //Remove the old adorner.
            if (_lassoAdorner == null) return;
            AdornerLayer aly = AdornerLayer.GetAdornerLayer(_targetControl);
            aly?.Remove(_lassoAdorner);
        }

        public event EventHandler<LassoSelectionEventArgs> LassoCompleted;
        public event EventHandler<PointClickedEventArgs> PointClicked;

        public LassoSelectionExtension(Control targetControl)
        {
            _targetControl = targetControl;

            _targetControl.MouseMove += OnMouseMove;
            _targetControl.MouseLeftButtonDown += OnMouseLeftButtonDown;
            _targetControl.MouseLeftButtonUp += OnMouseLeftButtonUp;
        }

        private void OnMouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                var mousePosition = e.GetPosition(_targetControl);

                if (!_isDragging)
                {
                    if (!IsDragStarted(mousePosition)) return;
                    // The drag starts only if capture succeeds, so later moves and the release
                    // still arrive after the pointer leaves the control.
                    if (!_targetControl.CaptureMouse()) return;

                    _isDragging = true;

                    LassoAdorner = new GraphLassoAdorner(_targetControl)
                    {
                        ViewPort = SelectionArea
                    };

                    // Seeding with the press point and the current point makes the lasso include
                    // the distance moved before the threshold was met.
                    LassoAdorner.AddPoint(_dragStart);
                    LassoAdorner.AddPoint(mousePosition);
                }
                else
                {
                    LassoAdorner?.AddPoint(mousePosition);
                }
            }
            else
            {
                // A move with the button up while still dragging means the release was not seen
                // here. The drag is dropped and capture released without raising LassoCompleted.
                if (_isDragging)
                {
                    // user released the button
                    _isDragging = false;
                    _dragStart = new Point(-1, -1);
                    LassoAdorner = null;

                    _targetControl.ReleaseMouseCapture();
                }
            }
        }

        /// <summary>
        /// Either axis alone reaching the system minimum drag distance is enough.
        /// </summary>
        private bool IsDragStarted(Point current) =>
            //Check if the user dragged for some amount of distance before making selection.
            _dragStart.X != -1 && _dragStart.Y != -1 && (
            Math.Abs(current.X - _dragStart.X) >= SystemParameters.MinimumHorizontalDragDistance ||
            Math.Abs(current.Y - _dragStart.Y) >= SystemParameters.MinimumVerticalDragDistance);

        private void OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e) =>
            _dragStart = e.GetPosition(_targetControl);

        private void OnMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (_isDragging)
            {
                if (LassoAdorner != null)
                {
                    PathGeometry selectedGeometry = LassoAdorner.GetPath();

                    if (SelectionArea != null)
                    {
                        // Moves the lasso into coordinates relative to SelectionArea's top-left,
                        // matching the offset applied to single clicks below.
                        selectedGeometry.Transform = new TranslateTransform(-SelectionArea.Value.Left, -SelectionArea.Value.Top);
                    }

                    // The bounds are measured with the lasso pen, so they include the stroke
                    // width.
                    Rect polyBoundRect = selectedGeometry.GetRenderBounds(GraphLassoAdorner.LassoPen);
                    double offset = 5;
                    Rect area = polyBoundRect;

                    // Modifier keys are read at release time, not when the drag started.
                    LassoSelectionEventArgs eventArgs = new LassoSelectionEventArgs(selectedGeometry, area, offset, ResourcesUtils.IsControlPressed, ResourcesUtils.IsShiftPressed);

                    OnLassoCompleted(eventArgs);

                }

                _isDragging = false;
                _dragStart = new Point(-1, -1);
                LassoAdorner = null;

                _targetControl.ReleaseMouseCapture();
            }
            else
            {
                Point pt = e.GetPosition(_targetControl);

                if (SelectionArea != null)
                {
                    pt.Offset(-SelectionArea.Value.Left, -SelectionArea.Value.Top);
                }

                OnPointClicked(new PointClickedEventArgs(pt, ResourcesUtils.IsControlPressed, ResourcesUtils.IsShiftPressed));

                _dragStart = new Point(-1, -1);
            }
        }

        private void OnLassoCompleted(LassoSelectionEventArgs e) => LassoCompleted?.Invoke(this, e);

        protected virtual void OnPointClicked(PointClickedEventArgs e) => PointClicked?.Invoke(this, e);



    }
}
