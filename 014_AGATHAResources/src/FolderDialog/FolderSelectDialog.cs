using System.Windows;
using Microsoft.Win32;

namespace AGATHA_Resources.FolderDialog
{
    /// <summary>
    /// The Windows folder picker.
    /// </summary>
    public class FolderSelectDialog
    {
        public string Title { get; set; }

        public string InitialDirectory { get; set; }

        /// <summary>
        /// The folder chosen, after ShowDialog returned true.
        /// </summary>
        public string FileName { get; private set; }

        /// <summary>
        /// True when the user chose a folder; a null owner shows the dialog without one.
        /// </summary>
        public bool ShowDialog(Window owner)
        {
            var dialog = new OpenFolderDialog
            {
                Title = Title,
                InitialDirectory = InitialDirectory,
                Multiselect = false
            };
            var result = owner != null ? dialog.ShowDialog(owner) : dialog.ShowDialog();
            if (result != true) return false;

            FileName = dialog.FolderName;
            return true;
        }
    }
}
