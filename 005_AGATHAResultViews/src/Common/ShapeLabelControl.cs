using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace AGATHA_ResultViews.Common
{
    /// <summary>
    /// Control for rendering the shape of a DataPoint group on the legend.
    /// </summary>
    public class ShapeLabelControl : Control
    {
        /// <summary>
        /// Attached property for the ShapeManager
        /// </summary>
        public static readonly DependencyProperty ShapeManagerProperty =
            DependencyProperty.RegisterAttached("ShapeManager", typeof(ShapeManagerVM), typeof(ShapeLabelControl),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.Inherits |
                                                FrameworkPropertyMetadataOptions.AffectsRender));
        
        /// <summary>
        /// Called when the control is about to render
        /// </summary>
        protected override void OnRender(DrawingContext drawingContext)
        {
            int width = (int)this.RenderSize.Width;
            int height = (int)this.RenderSize.Height;

            var shapeManager = ShapeLabelControl.GetShapeManager(this);
            var group = this.DataContext as CustomGroup;
            
            // Nothing is drawn at zero size, with no inherited manager, or when the DataContext is
            // not a CustomGroup.
            if (width <= 0 || height <= 0 || shapeManager == null || group == null)
            {
                return;
            }

            // A fresh bitmap matching the control's size is created on every render.
            var wb = BitmapFactory.New(width, height);
            // The top edge is truncated to an int to centre a 10x10 box. For example, height 24
            // gives 7.
            var rect = new System.Drawing.Rectangle(0, (int)(height / 2.0 - 5), 10, 10);

            // The fill is transparent and the outline is black. The shape drawn is whichever one
            // the manager assigns to this group.
            GraphControl<object>.DrawDataPoint(wb, rect, Colors.Transparent, Colors.Black, 
                                               shapeManager.GetShape(group));

            // The bitmap and the target rectangle share the control's size, so the image is not
            // stretched.
            drawingContext.DrawImage(wb, new Rect(0, 0, width, height));
        }

        /// <summary>
        /// Sets the ShapeManagerVM
        /// </summary>
        public static void SetShapeManager(UIElement element, ShapeManagerVM value)
        {
            element.SetValue(ShapeManagerProperty, value);
        }

        /// <summary>
        /// Gets the ShapeManagerVM
        /// </summary>
        public static ShapeManagerVM GetShapeManager(UIElement element)
        {
            return (ShapeManagerVM)element.GetValue(ShapeManagerProperty);
        }
    }
}
