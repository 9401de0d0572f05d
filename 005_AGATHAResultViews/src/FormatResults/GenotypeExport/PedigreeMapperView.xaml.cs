/*
 * Code-behind of the pedigree mapper view; it only loads the XAML layout.
 */
using System.Windows.Controls;

namespace AGATHA_ResultViews.FormatResults.GenotypeExport
{
    /// <summary>
    /// Interaction logic for PedigreeMapperView.xaml
    /// </summary>
    public partial class PedigreeMapperView : UserControl
    {
        public PedigreeMapperView()
        {
            InitializeComponent();
        }
    }
}
