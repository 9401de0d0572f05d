/*
 * WPF user control code-behind whose only work is loading its XAML-defined content when
 * constructed.
 */
using System.Windows;
using System.Windows.Controls;

namespace AGATHA_ResultViews.ColorManager
{
    /// <summary>
    /// Interaction logic for GroupColorLegendView.xaml
    /// </summary>
    public partial class GroupColorLegendView : UserControl
    {
        public GroupColorLegendView()
        {
            // Builds the visual tree from the XAML; without this call the control would display
            // nothing.
            InitializeComponent();
        }
    }
}
