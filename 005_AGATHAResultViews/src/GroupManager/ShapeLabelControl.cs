/*
 * Draws a group's marker shape as a legend entry. The inherited ShapeManager attached property
 * supplies the shape manager, and the DataContext supplies the CustomGroup. OnRender draws the
 * shape into a bitmap the size of the control through GraphControl's DrawDataPoint, then draws
 * that bitmap over the whole control.
 */
using AGATHA_ResultViews.Graph;
using AGATHA_ResultViews.ShapeManager;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace AGATHA_ResultViews.GroupManager
{
    public class ShapeLabelControl : Control
    {
        public static readonly DependencyProperty ShapeManagerProperty =
            DependencyProperty.RegisterAttached("ShapeManager", typeof(ShapeManagerVM), typeof(ShapeLabelControl),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender |
                                                    FrameworkPropertyMetadataOptions.Inherits));

        protected override void OnRender(DrawingContext drawingContext)
        {
            int width = (int)RenderSize.Width;
            int height = (int)RenderSize.Height;
            var shapeManager = GetShapeManager(this);
            var group = DataContext as CustomGroup;
            // Skipped until layout gives a size, or when there is no manager or the DataContext is
            // not a CustomGroup.
            if (width <= 0 || height <= 0 || shapeManager == null || group == null)
            {
                return;
            }

            // A new bitmap is created on every render, sized to the control so that its pixels map
            // 1:1 onto the control.
            var wb = BitmapFactory.New(width, height);
            // A 10 by 10 marker at the left edge, with its top at half the height minus 5,
            // truncated to whole pixels. Height 25 gives y = 7.
            var dataPointBounds = new System.Drawing.Rectangle(x: 0, y: (int)((height / 2.0) - 5), width: 10, height: 10);
            // The transparent fill means only the shape's black outline shows.
            GraphControl<object>.DrawDataPoint(
                            bitmap: wb,
                            bounds: dataPointBounds,
                            color: Colors.Transparent,
                            borderColor: Colors.Black,
                            shape: shapeManager.GetShape(group));
            drawingContext.DrawImage(wb, new Rect(0, 0, width, height));
        }

        public static void SetShapeManager(UIElement element, ShapeManagerVM value)
        {
            element.SetValue(ShapeManagerProperty, value);
        }

        public static ShapeManagerVM GetShapeManager(UIElement element)
        {
            return (ShapeManagerVM)element.GetValue(ShapeManagerProperty);
        }
    }
}
