/*
 * Code-behind of the B allele frequency test table tab; its constructor only loads the XAML layout
 * through InitializeComponent.
 */
using System.Windows.Controls;

namespace AGATHA_ResultViews.Table.BAlleleFrequency
{
    /// <summary>
    /// Interaction logic for BAlleleFrequencyTestTableTabView.xaml
    /// </summary>
    public partial class BAlleleFrequencyTestTableTabView : UserControl
    {
        public BAlleleFrequencyTestTableTabView()
        {
            InitializeComponent();
        }
    }
}
