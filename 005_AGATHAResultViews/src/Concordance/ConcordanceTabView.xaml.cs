using System.Windows.Controls;

namespace AGATHA_ResultViews.Concordance
{
    /// <summary>
    /// Interaction logic for ConcordanceTabView.xaml
    /// </summary>
    public partial class ConcordanceTabView : UserControl
    {
        public ConcordanceTabView()
        {
            InitializeComponent();
        }
    }
}
