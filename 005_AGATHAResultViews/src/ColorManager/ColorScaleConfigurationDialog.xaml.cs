using System.Windows.Controls;
using AGATHA_ResultViews.Common;

namespace AGATHA_ResultViews.ColorManager
{
    /// <summary>
    /// Edits the colour scale of a float column (FloatValueColorManagerVM "Configure").
    /// </summary>
    internal partial class ColorScaleConfigurationDialog : UserControl
    {
        public ColorScaleConfigurationDialog(ColorScaleConfigurationVM viewModel)
        {
            InitializeComponent();
            DataContext = viewModel;
        }
    }
}
