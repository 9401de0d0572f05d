using System.Windows.Controls;
using DataAccess.Services;

namespace AGATHA_ResultViews.PlateView
{
    /// <summary>
    /// The plate view tab: one expander per plate of the PlateTabVM.
    /// </summary>
    public partial class PlateTabView : UserControl
    {
        private readonly IDialogService _dialogService;

        public PlateTabView(IDialogService dialogService)
        {
            _dialogService = dialogService;
            InitializeComponent();
        }
    }
}
