/*
 * Implements drag-to-reorder for a ListView by hooking its mouse and drag events in the
 * constructor. A press over an item is remembered. Once the mouse moves past the system drag
 * distance with the button held, the item under the press point becomes the dragged item and a
 * blocking DoDragDrop starts. DragOver accepts only that item and moves the adorner picture, and
 * Drop moves the item within the ObservableCollection. A finally block clears the shared drag
 * state when DoDragDrop returns.
 */
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;

namespace AGATHA_AnalysisSetup
{
    /// <summary>
    /// Lets the user reorder the items of a ListView by dragging them. The ListView's ItemsSource
    /// must be an ObservableCollection of T; the dragged item is moved to the index of the item it
    /// is dropped on (or to the end). While dragging, a copy of the item follows the mouse with
    /// DragAdornerOpacity.
    /// </summary>
    public class ListViewDragDropManager<T> where T : class
    {
        private readonly ListView _listView;
        private Point _dragStart;
        private bool _mouseDownOnItem;
        private T _draggedItem;
        private DragAdorner _adorner;

        public ListViewDragDropManager(ListView listView)
        {
            _listView = listView;
            DragAdornerOpacity = 0.7;
            // Without AllowDrop the ListView raises neither DragOver nor Drop.
            _listView.AllowDrop = true;
            // Preview (tunnelling) events let the press and move be seen before the ListView's own
            // handling.
            _listView.PreviewMouseLeftButtonDown += OnPreviewMouseLeftButtonDown;
            _listView.PreviewMouseMove += OnPreviewMouseMove;
            _listView.DragOver += OnDragOver;
            _listView.Drop += OnDrop;
        }

        public double DragAdornerOpacity { get; set; }

        private void OnPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            _dragStart = e.GetPosition(_listView);
            _mouseDownOnItem = GetItemContainerAt(_dragStart) != null;
        }

        private void OnPreviewMouseMove(object sender, MouseEventArgs e)
        {
            // Starts at most one drag per press, because _draggedItem stays set for the whole of
            // DoDragDrop.
            if (!_mouseDownOnItem || e.LeftButton != MouseButtonState.Pressed || _draggedItem != null) return;

            var position = e.GetPosition(_listView);
            if (System.Math.Abs(position.X - _dragStart.X) < SystemParameters.MinimumHorizontalDragDistance &&
                System.Math.Abs(position.Y - _dragStart.Y) < SystemParameters.MinimumVerticalDragDistance) return;

            // Hit-tests the press point, not the current one, so the dragged item is the one
            // pressed even if the mouse has since left it.
            var container = GetItemContainerAt(_dragStart);
            if (container == null) return;
            _draggedItem = _listView.ItemContainerGenerator.ItemFromContainer(container) as T;
            if (_draggedItem == null) return;

            var layer = AdornerLayer.GetAdornerLayer(_listView);
            if (layer != null)
            {
                // The offset is the press point relative to the item's top-left corner, so the
                // picture keeps the grab point under the mouse.
                _adorner = new DragAdorner(_listView, container, DragAdornerOpacity, _dragStart - container.TranslatePoint(new Point(), _listView));
                layer.Add(_adorner);
            }

            try
            {
                // DoDragDrop blocks until a drop or cancel. The finally block runs either way and
                // clears the adorner and state for the next press.
                DragDrop.DoDragDrop(_listView, _draggedItem, DragDropEffects.Move);
            }
            finally
            {
                if (_adorner != null) layer?.Remove(_adorner);
                _adorner = null;
                _draggedItem = null;
                _mouseDownOnItem = false;
            }
        }

        private void OnDragOver(object sender, DragEventArgs e)
        {
            // Only a drag started by this manager is accepted; any other dragged data shows no
            // drop effect.
            e.Effects = _draggedItem != null ? DragDropEffects.Move : DragDropEffects.None;
            _adorner?.SetPosition(e.GetPosition(_listView));
            e.Handled = true;
        }

        private void OnDrop(object sender, DragEventArgs e)
        {
            var items = _listView.ItemsSource as ObservableCollection<T>;
            if (_draggedItem == null || items == null)
            {
                e.Effects = DragDropEffects.None;
                return;
            }

            var oldIndex = items.IndexOf(_draggedItem);
            var target = GetItemContainerAt(e.GetPosition(_listView));
            // A drop off any item moves the item to the end: with four items, dropping index 0 on
            // blank space gives Move(0, 3). Moving down lands the item at the target's index,
            // which shifts the target up by one.
            var newIndex = target == null ? items.Count - 1 : _listView.ItemContainerGenerator.IndexFromContainer(target);
            if (oldIndex >= 0 && newIndex >= 0 && oldIndex != newIndex) items.Move(oldIndex, newIndex);
            e.Effects = DragDropEffects.Move;
        }

        private ListViewItem GetItemContainerAt(Point position)
        {
            // Walks up from the hit element to its ListViewItem. The result is null when the point
            // is on blank space or outside any item.
            var hit = _listView.InputHitTest(position) as DependencyObject;
            while (hit != null && !(hit is ListViewItem))
            {
                hit = VisualTreeHelper.GetParent(hit);
            }
            return hit as ListViewItem;
        }

        /// <summary>
        /// A translucent picture of the dragged item drawn at the mouse position.
        /// </summary>
        private class DragAdorner : Adorner
        {
            private readonly Rectangle _child;
            private readonly Vector _offset;
            private Point _position;

            public DragAdorner(UIElement adornedElement, FrameworkElement item, double opacity, Vector offset)
                : base(adornedElement)
            {
                _offset = offset;
                _child = new Rectangle
                {
                    Width = item.ActualWidth,
                    Height = item.ActualHeight,
                    Fill = new VisualBrush(item),
                    Opacity = opacity,
                    IsHitTestVisible = false
                };
                // The adorner is not hit-testable, so the picture never takes the place of the
                // items under the mouse.
                IsHitTestVisible = false;
                AddVisualChild(_child);
            }

            public void SetPosition(Point position)
            {
                // Asking the layer to update makes it read GetDesiredTransform again with the new
                // position.
                _position = position;
                (Parent as AdornerLayer)?.Update(AdornedElement);
            }

            protected override int VisualChildrenCount => 1;

            protected override Visual GetVisualChild(int index) => _child;

            protected override Size MeasureOverride(Size constraint)
            {
                _child.Measure(constraint);
                return _child.DesiredSize;
            }

            protected override Size ArrangeOverride(Size finalSize)
            {
                // The child is arranged at the origin; its position comes only from
                // GetDesiredTransform.
                _child.Arrange(new Rect(_child.DesiredSize));
                return finalSize;
            }

            public override GeneralTransform GetDesiredTransform(GeneralTransform transform)
            {
                var result = new GeneralTransformGroup();
                result.Children.Add(base.GetDesiredTransform(transform));
                // The translation is the mouse position minus the grab offset. An item grabbed
                // 10,5 from its corner, with the mouse at 100,50, puts the picture's corner at
                // 90,45.
                result.Children.Add(new TranslateTransform(_position.X - _offset.X, _position.Y - _offset.Y));
                return result;
            }
        }
    }
}
