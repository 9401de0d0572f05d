using System.Windows.Controls;
using AGATHA_ResultViews.Common;
using DataAccess.Services;

namespace AGATHA_ResultViews.ColorManager
{
    /// <summary>
    /// Edits the colour scale of a float column (FloatValueColorManagerVM "Configure"). OK is
    /// accepted only while the view model has no ErrorMessage, as its Update needs.
    /// </summary>
    internal partial class ColorScaleConfigurationDialog : UserControl, IValidateDialog
    {
        private readonly ColorScaleConfigurationVM _viewModel;

        public ColorScaleConfigurationDialog(ColorScaleConfigurationVM viewModel)
        {
            InitializeComponent();
            DataContext = _viewModel = viewModel;
        }

        public bool Validate(out string error)
        {
            error = _viewModel.ErrorMessage;
            return error == null;
        }
    }
}
