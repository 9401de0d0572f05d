using System.Windows.Controls;
using DataAccess.Services;

namespace AGATHA_ResultViews.WholeGenomeView
{
    /// <summary>
    /// The whole genome view tab's settings (WGVTabConfigVM), shown in a dialog by the tab's
    /// ConfigCommand; OK is accepted once the view model's Validate passes.
    /// </summary>
    public partial class WGVTabConfigView : UserControl, IValidateDialog
    {
        public IWGVTabConfigVM VM
        {
            get { return DataContext as IWGVTabConfigVM; }
            set { DataContext = value; }
        }

        public WGVTabConfigView()
        {
            InitializeComponent();
        }

        public bool Validate(out string error)
        {
            error = null;
            return VM == null || VM.Validate(out error);
        }
    }
}
