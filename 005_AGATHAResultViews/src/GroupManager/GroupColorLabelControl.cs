/*
 * Draws a small color swatch for a group, for use as a legend entry. The inherited ColorManager
 * attached property supplies the color manager, and the control's DataContext supplies the
 * CustomGroup. OnRender asks the manager for the group's color and draws a 10 by 10 square with a
 * one-pixel black border, centered vertically.
 */
using AGATHA_ResultViews.ColorManager;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace AGATHA_ResultViews.GroupManager
{
    public class GroupColorLabelControl : Control
    {
        /// <summary>
        /// Inherits lets a manager set once on an ancestor reach every label inside it;
        /// AffectsRender redraws the swatch whenever the manager changes.
        /// </summary>
        public static readonly DependencyProperty ColorManagerProperty =
            DependencyProperty.RegisterAttached("ColorManager", typeof(ColorManagerVM), typeof(GroupColorLabelControl),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender |
                                                    FrameworkPropertyMetadataOptions.Inherits));
        /// <summary>
        /// Created and frozen once in the static constructor, so every instance shares one
        /// immutable pen.
        /// </summary>
        private static readonly Pen _blackPen;
        static GroupColorLabelControl()
        {
            _blackPen = new Pen(Brushes.Black, 1);
            _blackPen.Freeze();
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            int width = (int)RenderSize.Width;
            int height = (int)RenderSize.Height;
            var manager = GetColorManager(this) as GroupColorManagerVM;
            var group = DataContext as CustomGroup;
            // Nothing is drawn before layout gives a size, when the manager is not a
            // GroupColorManagerVM, or when the DataContext is not a CustomGroup.
            if (width <= 0 || height <= 0 || manager == null || group == null)
            {
                return;
            }

            var brush = GetGroupColorBrush(group, manager);
            brush.Freeze();
            // The 0.5 offsets put the one-pixel border on pixel centers. With height 20 the
            // square's top is Round(10 - 5) + 0.5 = 5.5.
            drawingContext.DrawRectangle(brush, _blackPen, new Rect(0.5, Math.Round((height / 2.0) - 5) + 0.5, 10, 10));
        }

        internal static SolidColorBrush GetGroupColorBrush(CustomGroup group, GroupColorManagerVM colorManager)
        {
            return new SolidColorBrush(GetGroupColor(group, colorManager));
        }

        private static Color GetGroupColor(CustomGroup group, GroupColorManagerVM colorManager)
        {
            return colorManager.GetColor(group);
        }

        public static void SetColorManager(UIElement element, ColorManagerVM value)
        {
            element.SetValue(ColorManagerProperty, value);
        }

        public static ColorManagerVM GetColorManager(UIElement element)
        {
            return (ColorManagerVM)element.GetValue(ColorManagerProperty);
        }
    }
}
