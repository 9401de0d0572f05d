using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using DataAccess.Services;

namespace AGATHA_ResultViews.Table.SNPListDialog
{
    /// <summary>
    /// Lets the user pick one of the batch's probeset lists; when editable, a new list name may be
    /// typed as well. The last used list is preselected.
    /// </summary>
    public partial class ChooseSNPListDialog : UserControl, IValidateDialog
    {
        public ChooseSNPListDialog(bool isEditable, string lastUsedSNPList, IEnumerable<string> snpListNames)
        {
            InitializeComponent();

            var names = (snpListNames ?? Enumerable.Empty<string>()).ToList();
            _comboBox.IsEditable = isEditable;
            _comboBox.ItemsSource = names;
            if (!string.IsNullOrEmpty(lastUsedSNPList) && names.Contains(lastUsedSNPList))
            {
                _comboBox.SelectedItem = lastUsedSNPList;
            }
            else if (names.Count > 0)
            {
                _comboBox.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// The chosen or typed list name.
        /// </summary>
        public string SNPListName
        {
            get { return _comboBox.IsEditable ? _comboBox.Text : _comboBox.SelectedItem as string; }
        }

        public bool Validate(out string error)
        {
            if (string.IsNullOrWhiteSpace(SNPListName))
            {
                error = "Please choose a ProbeSet List.";
                return false;
            }
            error = null;
            return true;
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            _comboBox.Focus();
        }
    }
}
