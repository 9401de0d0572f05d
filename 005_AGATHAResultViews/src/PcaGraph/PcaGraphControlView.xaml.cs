/*
 * Shows a 3D scatter plot and turns lasso gestures into row selections. When a lasso finishes,
 * each ModelUIElement3D in the viewport that maps to a data point is reduced to the center of its
 * on-screen bounds. The points whose centers fall inside the lasso go to the view model's
 * SetSelection, together with the left-Ctrl state. The view follows DataContext changes to keep
 * its PropertyChanged subscription current, and fits the camera to the scene whenever ItemsObjects
 * changes.
 */
using System.Collections.Generic;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Media3D;
using AGATHA_ResultViews.Common;
using AGATHA_ResultViews.CommonEventArgs;
using HelixToolkit.Wpf;

namespace AGATHA_ResultViews.PcaGraph
{
   public partial class PcaGraphControlView : UserControl
   {
      private readonly LassoSelectionExtension _lassoSelectionExtension;
      private bool _isDragging;
      private Point _dragStart;
      private const double HitTestRect = 10;
      private static readonly Point StartDtagPoint = new Point(-1,-1);

      public PcaGraphControlView()
      {
         InitializeComponent();
         // The extension is given this control and reports finished lassos through LassoCompleted,
         // which is the only path into SetSelection here.
         _lassoSelectionExtension =  new LassoSelectionExtension(this);
         _lassoSelectionExtension.LassoCompleted += LassoSelectionExtensionOnLassoCompleted;
      }

      private void LassoSelectionExtensionOnLassoCompleted(object sender, LassoSelectionEventArgs e)
      {
         if (DataContext is PcaGraphControlViewModel vm)
         {
            var ctrlKeyDown = Keyboard.IsKeyDown(Key.LeftCtrl);
            var selCollection = new List<Table.Row.RowVM>();
            foreach (Visual3D itemO in Viewport3D.ItemsSource)
            {
               if (itemO is ModelUIElement3D itemM)
               { 
                  var item = PcaGraphControlViewModel.GetDataPoint(itemM);
                  if (item == null) continue;
                  // UIElement3D keeps its on-screen bounding box in the non-public
                  // Visual2DContentBounds property, read here by reflection; a point is selected
                  // only when the center of that box lies inside the lasso.
                  var visual2DContentBounds = (Rect) typeof(UIElement3D).GetProperty("Visual2DContentBounds", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.GetProperty).GetValue(itemM);
                  var itemCenter = new Point(visual2DContentBounds.X + visual2DContentBounds.Width / 2, visual2DContentBounds.Y + visual2DContentBounds.Height / 2);
                  if (e.IsSelected(itemCenter.X, itemCenter.Y)) selCollection.Add(item.Tag.Item);
               }
            }
            // Runs even when nothing was hit, so an empty list still reaches the view model.
            vm.SetSelection(selCollection,ctrlKeyDown);
         }
      }

      private void Viewport3D_OnPreviewMouseDown(object sender, MouseButtonEventArgs e)
      {
         if (DataContext is PcaGraphControlViewModel vm) vm.MenuVisible = false;
      }

      protected override void OnMouseMove(MouseEventArgs e)
      {
         base.OnMouseMove(e);
      }

      protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
      {
         _dragStart = e.GetPosition(this);
         OnMouseDown(e);
      }

      protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
      {   
         if (_isDragging)
         {
            ReleaseMouseCapture();
            return;
         }
         _dragStart = StartDtagPoint;
         base.OnMouseLeftButtonUp(e);
         return;
      }

      bool Intersects(Rect r, Rect rect)
      {
         // Strict comparisons mean rectangles that only share an edge do not intersect:
         // (0,0,10,10) and (10,0,5,5) give false because 10 < 10 fails.
         return rect.X < r.X + r.Width && r.X < rect.X + rect.Width && rect.Y < r.Y + r.Height && r.Y < rect.Y + rect.Height;
      }

      private void ScatterPlot3D_OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
      {
         // Moving the handler from the old view model to the new one stops a replaced view model
         // from still triggering zooms.
         if (e.OldValue is PcaGraphControlViewModel oldValue)
         {
            oldValue.PropertyChanged -= ScatterPlot3D_PropertyChanged;
         }
         if (e.NewValue is PcaGraphControlViewModel newValue)
         {
            newValue.PropertyChanged += ScatterPlot3D_PropertyChanged;
         }
      }

      private void ScatterPlot3D_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs propertyChangedEventArgs)
      {
         if (propertyChangedEventArgs.PropertyName == nameof(PcaGraphControlViewModel.ItemsObjects))
         {
            Viewport3D.ZoomExtents();
         }
      }
   }
}
