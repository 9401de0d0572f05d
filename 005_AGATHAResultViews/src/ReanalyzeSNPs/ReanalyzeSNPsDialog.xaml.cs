/*
 * Hosts a dialog bound to the supplied view model and hands validation straight to that view
 * model, so a caller using it through IValidateDialog gets the view model's verdict and error
 * text.
 */
using System.Windows.Controls;
using DataAccess.Services;

namespace AGATHA_ResultViews.ReanalyzeSNPs
{
    /// <summary>
    /// Interaction logic for ReanalyzeSNPsDialog.xaml
    /// </summary>
    public partial class ReanalyzeSNPsDialog : UserControl, IValidateDialog
    {
        public ReanalyzeSNPsDialogVM VM { get; private set; }

        public ReanalyzeSNPsDialog(ReanalyzeSNPsDialogVM vm)
        {
            InitializeComponent();

            VM = vm;
            this.DataContext = VM;
        }

        public bool Validate(out string error)
        {
            return VM.Validate(out error);
        }
    }
}
