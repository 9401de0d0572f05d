/*
 * A combo box for picking a Color: its list starts with every public static property of Colors,
 * each drawn as a swatch beside its name, and the SelectedColor dependency property and the
 * selected item follow each other. Setting SelectedColor selects the matching item through
 * SelectColor, and picking an item writes its colour back to SelectedColor; a colour not yet in
 * the list is appended under its ToString text.
 */
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Shapes;

namespace AGATHA_Resources
{
    /// <summary>
    /// A drop-down of the named WPF colours, each shown with a swatch. SelectedColor binds two-way;
    /// a colour that has no name is added to the list as its "#AARRGGBB" text.
    /// </summary>
    public class ColorPicker : ComboBox
    {
        /// <summary>
        /// Black by default and two-way by default, so a binding writes a picked colour back
        /// without Mode=TwoWay; the change callback keeps the selected item in step.
        /// </summary>
        public static readonly DependencyProperty SelectedColorProperty = DependencyProperty.Register(
            nameof(SelectedColor), typeof(Color), typeof(ColorPicker),
            new FrameworkPropertyMetadata(Colors.Black, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnSelectedColorChanged));

        private readonly ObservableCollection<NamedColor> _colors;

        public ColorPicker()
        {
            _colors = new ObservableCollection<NamedColor>(typeof(Colors)
                .GetProperties(BindingFlags.Public | BindingFlags.Static)
                .Select(p => new NamedColor(p.Name, (Color)p.GetValue(null))));
            ItemsSource = _colors;
            ItemTemplate = CreateItemTemplate();
            // Selects the item for the default Black before any binding applies.
            SelectColor(SelectedColor);
        }

        public Color SelectedColor
        {
            get { return (Color)GetValue(SelectedColorProperty); }
            set { SetValue(SelectedColorProperty, value); }
        }

        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            base.OnSelectionChanged(e);
            // The inequality check ends the round trip: setting SelectedColor runs SelectColor,
            // which sets SelectedItem again and comes back here with equal colours.
            if (SelectedItem is NamedColor namedColor && namedColor.Color != SelectedColor)
            {
                SelectedColor = namedColor.Color;
            }
        }

        private static void OnSelectedColorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ColorPicker)d).SelectColor((Color)e.NewValue);
        }

        private void SelectColor(Color color)
        {
            // The first entry with an equal value wins, so when two names share one colour, the
            // one earlier in the list is shown.
            var item = _colors.FirstOrDefault(c => c.Color == color);
            if (item == null)
            {
                // For example alpha 255, red 0x12, green 0x34 and blue 0x56 is listed as
                // "#FF123456", and the entry stays in the list afterwards.
                item = new NamedColor(color.ToString(), color);
                _colors.Add(item);
            }
            SelectedItem = item;
        }

        private static DataTemplate CreateItemTemplate()
        {
            // Built in code with FrameworkElementFactory: a horizontal panel holding a 16 by 12
            // swatch filled from Brush and a text bound to Name.
            var panel = new FrameworkElementFactory(typeof(StackPanel));
            panel.SetValue(StackPanel.OrientationProperty, Orientation.Horizontal);

            var swatch = new FrameworkElementFactory(typeof(Rectangle));
            swatch.SetValue(FrameworkElement.WidthProperty, 16.0);
            swatch.SetValue(FrameworkElement.HeightProperty, 12.0);
            swatch.SetValue(FrameworkElement.MarginProperty, new Thickness(0, 0, 4, 0));
            swatch.SetValue(Shape.StrokeProperty, Brushes.Gray);
            swatch.SetBinding(Shape.FillProperty, new Binding(nameof(NamedColor.Brush)));
            panel.AppendChild(swatch);

            var text = new FrameworkElementFactory(typeof(TextBlock));
            text.SetBinding(TextBlock.TextProperty, new Binding(nameof(NamedColor.Name)));
            panel.AppendChild(text);

            return new DataTemplate { VisualTree = panel };
        }

        public class NamedColor
        {
            public NamedColor(string name, Color color)
            {
                Name = name;
                Color = color;
                Brush = color.ToBrush();
            }

            public string Name { get; }

            public Color Color { get; }

            public Brush Brush { get; }
        }
    }
}
