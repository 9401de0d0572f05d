/*
 * Draws a small square, filled with the color that a group color manager assigns to the group in
 * the control's DataContext and outlined in black, centred vertically in the control. The manager
 * comes from an attached property that inherits down the element tree, so setting it once on an
 * ancestor reaches every label below it. AffectsRender redraws the square when the manager
 * changes, and GetGroupColorBrush builds the same brush for other callers.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace AGATHA_ResultViews.Common
{

    /// <summary>
    /// Draws the color the style the group is set to.
    /// </summary>
    public class GroupColorLabelControl : Control
    {

        /// <summary>
        /// Attached property for the ColorManager
        /// </summary>
        public static readonly DependencyProperty ColorManagerProperty =
            DependencyProperty.RegisterAttached("ColorManager", typeof(ColorManagerVM), typeof(GroupColorLabelControl),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.Inherits |
                                                FrameworkPropertyMetadataOptions.AffectsRender));

        /// <summary>
        /// A pen with which to draw with
        /// </summary>
        static readonly Pen _blackPen;

        static GroupColorLabelControl()
        {
            _blackPen = new Pen(Brushes.Black, 1);
            // Freezing makes the one static pen immutable, so every instance and render thread can
            // share it.
            _blackPen.Freeze();
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            int width = (int)this.RenderSize.Width;
            int height = (int)this.RenderSize.Height;

            // The property is typed as ColorManagerVM, but only a GroupColorManagerVM can color a
            // group; any other manager gives null, and nothing is drawn.
            var colorManager = GroupColorLabelControl.GetColorManager(this) as GroupColorManagerVM;
            var group = this.DataContext as CustomGroup;

            if (width <= 0 || height <= 0 || colorManager == null || group == null)
            {
                return;
            }

            Brush brush = GetGroupColorBrush(group, colorManager);

            brush.Freeze();

            // The 0.5 offsets put the 1-pixel outline on whole pixels so it stays sharp; for a
            // height of 25, Math.Round(7.5) = 8 places the top at 8.5.
            drawingContext.DrawRectangle(brush, _blackPen, new System.Windows.Rect(0.5, System.Math.Round(height / 2.0 - 5) + 0.5, 10, 10));
        }

        internal static SolidColorBrush GetGroupColorBrush(CustomGroup group, GroupColorManagerVM colorManager)
        {
            return new SolidColorBrush(GetGroupColor(group, colorManager));
        }

        private static Color GetGroupColor(CustomGroup group, GroupColorManagerVM colorManager)
        {
            return colorManager.GetColor(group);
        }

        /// <summary>
        /// Sets the ColorManagerVM
        /// </summary>
        public static void SetColorManager(UIElement element, ColorManagerVM value)
        {
            element.SetValue(ColorManagerProperty, value);
        }

        /// <summary>
        /// Gets the ColorManagerVM
        /// </summary>
        public static ColorManagerVM GetColorManager(UIElement element)
        {
            return (ColorManagerVM)element.GetValue(ColorManagerProperty);
        }
    }
}
