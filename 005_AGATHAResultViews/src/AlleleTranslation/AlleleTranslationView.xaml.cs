/*
 * Code-behind that only loads the allele translation view's XAML-defined content through
 * InitializeComponent.
 */
using System.Windows.Controls;

namespace AGATHA_ResultViews.AlleleTranslation
{
    /// <summary>
    /// Interaction logic for AlleleTranslationView.xaml
    /// </summary>
    public partial class AlleleTranslationView : UserControl
    {
        public AlleleTranslationView()
        {
            InitializeComponent();
        }
    }
}
