/*
 * WPF user control code-behind that keeps its view model in DataContext and exposes it through a
 * typed property.
 */
using System.Windows;
using System.Windows.Controls;

namespace ZenviTro
{
    public partial class LibraryList : UserControl
    {
        #region PROPERTIES

        #region ViewModel

        public LibraryListVM VM
        {
            // Yields null when DataContext is unset or holds another type, because the as cast
            // does not throw.
            get => DataContext as LibraryListVM;
            set => DataContext = value;
        }

        #endregion

        #endregion

        #region CONSTRUCTION

        public LibraryList()
        {
            InitializeComponent();
        }

        #endregion
    }
}
