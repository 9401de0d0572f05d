/*
 * Delegates dialog validation to the view model: Validate casts DataContext to
 * ICreateCNReferenceVM and returns that model's result and error text.
 */
using DataAccess.Services;
using System.Windows;
using System.Windows.Controls;

namespace AGATHA_ResultViews.Dialogs.CreateCNReference
{
    /// <summary>
    /// Interaction logic for CreateCNReferenceView.xaml
    /// </summary>
    public partial class CreateCNReferenceView : UserControl, IValidateDialog
    {
        public CreateCNReferenceView()
        {
            InitializeComponent();
        }

        public bool Validate(out string error)
        {
            // An unset DataContext, or one of another type, makes the as-cast null, so this call
            // throws NullReferenceException.
            return (DataContext as ICreateCNReferenceVM).Validate(out error);
        }
    }
}
