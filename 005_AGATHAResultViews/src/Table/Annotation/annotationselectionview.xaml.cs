/*
 * A WPF control that keeps its view model in DataContext and hands dialog validation to it,
 * reporting success when no view model is set.
 */
using AGATHA_ResultViews.Table.Annotation;
using DataAccess.Services;
using System.Windows.Controls;

namespace AGATHA_ResultViews.Table.Annotation
{
    /// <summary>
    /// Interaction logic for AnnotationSelectionView.xaml
    /// </summary>
    public partial class AnnotationSelectionView : UserControl, IValidateDialog
    {
        public AnnotationSelectionVM VM
        {
            // Returns null when DataContext holds any other type, which makes Validate pass.
            get { return DataContext as AnnotationSelectionVM; }
            set { DataContext = value; }
        }

        public AnnotationSelectionView()
        {
            InitializeComponent();
        }

        public bool Validate(out string error)
        {
            if (VM != null)
                return VM.Validate(out error);
            // With no view model there is nothing to check, so the error is null and the result is
            // true.
            error = null;
            return true;
        }
    }
}
