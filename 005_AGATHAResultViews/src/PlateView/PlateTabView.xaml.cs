using System.Windows.Controls;
using DataAccess.Services;

namespace AGATHA_ResultViews.PlateView
{
    /// <summary>
    /// The plate view tab: each plate's wells and, for 384-well plates, its quarter plates.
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
