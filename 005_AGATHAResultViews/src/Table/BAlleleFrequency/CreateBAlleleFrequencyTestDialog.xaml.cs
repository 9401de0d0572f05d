/*
 * Code-behind for the batch allele consistency dialog; before the dialog is accepted, Validate
 * requires that a comparison batch folder has been chosen on the view model.
 */
using DataAccess.Services;
using System.Windows.Controls;

namespace AGATHA_ResultViews.Table.BAlleleFrequency
{
    public partial class CreateBAlleleFrequencyTestDialog : UserControl, IValidateDialog
    {
        public const string MessageTitle = "Batch Allele Consistency";

        readonly IDialogService _dialogService;

        public CreateBAlleleFrequencyTestDialog(IDialogService dialogService)
        {
            _dialogService = dialogService;
            InitializeComponent();
        }

        public bool Validate(out string error)
        {
            error = "";

            // If DataContext is not the expected view model, no check is made and validation
            // passes with an empty error.
            CreateBAlleleFrequencyTestDialogVM vm = DataContext as CreateBAlleleFrequencyTestDialogVM;
            if (vm != null)
            {
                if (string.IsNullOrWhiteSpace(vm.OtherBatchFolder))
                {
                    error = "Please select the comparison batch.";
                    return false;
                }
            }

            return true;
        }
    }
}
