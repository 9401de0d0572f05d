/*
 * A WPF control that validates by passing the check to its view model, held as the DataContext;
 * with no such view model it passes and reports no error.
 */
using System.Windows.Controls;
using DataAccess.Services;

namespace AGATHA_ResultViews.WholeGenomeView
{
    /// <summary>
    /// Interaction logic for WGVDataTypeConfigView.xaml
    /// </summary>
    public partial class WGVDataTypeConfigView : UserControl, IValidateDialog
    {
        public IWGVDataTypeConfigVM VM
        {
            // The "as" cast gives null when the DataContext is unset or of another type, so
            // Validate then passes.
            get { return this.DataContext as IWGVDataTypeConfigVM; }
            set { this.DataContext = value; }
        }

        public WGVDataTypeConfigView()
        {
            InitializeComponent();
        }

        public bool Validate(out string error)
        {
            if (VM != null)
            {
                return VM.Validate(out error);
            }
            else
            {
                // The out parameter must be assigned on every path, even when validation passes.
                error = null;

                return true;
            }
        }
    }
}
