using DataAccess;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace AGATHA_AnalysisSetup
{
    /// <summary>
    /// Custom control for displaying a multi-values list in a checkbox fashion
    /// </summary>
    public partial class CheckListDialog : UserControl
    {
        private readonly CheckListThresholdVm _checkListVM;

        /// <summary>
        /// List of all available CheckListItemVM items to be checked
        /// </summary>
        public List<CheckListItemVM> Items
        {
            get;
            private set;
        }

        /// <summary>
        /// Create a dialog and bind it with the given viewmodel
        /// </summary>
        /// <param name="checkListVM">Viewmodel to update</param>
        public CheckListDialog(CheckListThresholdVm checkListVM)
        {
            // Update the viewmodel with the given viewmodel
            _checkListVM = checkListVM;

            // Items are copies of the full list; CurrentValue is untouched until Update is called.
            Items = _checkListVM.FullCheckList.Select(c => new CheckListItemVM(c)).ToList();

            // Check checkbox items, based on the selected values
            if (!string.IsNullOrWhiteSpace(_checkListVM.CurrentValue))
            {
                // All selected values
                foreach (string f in _checkListVM.CurrentValue.Split(','))
                {
                    // Current selected value
                    string selectedValue = f.Trim();

                    // Only process not empty strings
                    if (!string.IsNullOrEmpty(selectedValue))
                    {
                        // Items in the checkboxes matching selected value
                        CheckListItemVM c = Items.FirstOrDefault
                        (
                            i => i.Name.Equals(selectedValue)
                        );
                        
                        // Check the corresponding item
                        if (c != null)
                            c.IsChecked = true;
                    }
                }
            }

            // Initialise visual components
            InitializeComponent();

            // Bind UI to viewmodel
            this.DataContext = this.Items;
        }

        /// <summary>
        /// Update the viewmodel based on UI changes
        /// </summary>
        public void Update()
        {
            // Writes names in list order joined with ", ", for example "A, C" for the first and
            // third checked, so reopening restores the same boxes.
            if (Items.Any(c => c.IsChecked == true))
            {
                _checkListVM.CurrentValue = string.Join(", ", Items.Where(c => c.IsChecked == true).Select(c => c.Name));
            }
            else
            {
                // Nothing checked gives an empty string, which the constructor reads back as no
                // selection.
                _checkListVM.CurrentValue = string.Empty;
            }
        }
    }
}
