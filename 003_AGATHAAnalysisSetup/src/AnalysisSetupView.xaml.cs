using System.Windows.Controls;

namespace AGATHA_AnalysisSetup
{
    /// <summary>
    /// The "New Analysis" tab: the sample list, array type, workflow, output folder and batch
    /// name, with the analysis and threshold settings panels beside them.
    /// </summary>
    public partial class AnalysisSetupView : UserControl
    {
        public AnalysisSetupView()
        {
            InitializeComponent();
        }
    }
}
