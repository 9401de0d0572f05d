using System.Windows.Controls;
using DataAccess.Services;

namespace AGATHA_ResultViews.Table.JalbeLixGenomicAnnotation
{
    /// <summary>
    /// Dialog content for choosing the JalbeLix genomic annotation file; its view model is the
    /// DataContext.
    /// </summary>
    public partial class JalbeLixGenomicAnnotationSelectionView : UserControl, IValidateDialog
    {
        public JalbeLixGenomicAnnotationSelectionVM VM
        {
            get { return DataContext as JalbeLixGenomicAnnotationSelectionVM; }
            set { DataContext = value; }
        }

        public JalbeLixGenomicAnnotationSelectionView()
        {
            InitializeComponent();
        }

        public bool Validate(out string error)
        {
            if (VM != null)
                return VM.Validate(out error);
            error = null;
            return true;
        }
    }
}
