using AGATHA_Resources;

namespace AGATHA_ResultViews.FormatResults.GenotypeExport
{
    /// <summary>
    /// One selectable extra column for the genotype CSV export; toggling it tells the parent to
    /// refresh its all-checked state.
    /// </summary>
    public class AdditionalDataColumnVM : BaseVM
    {
        #region Private fields

        private readonly FormatResultsVM _parent;
        private bool _isChecked;

        #endregion

        #region Public properties

        /// <summary>
        /// Name of the Data Column option, to be specified in GenBatch config file.
        /// This name is defined for the GenBatch compatibility and should not be changed.
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// The text displayed in the user interface
        /// </summary>
        public string DisplayName { get; private set; }


        /// <summary>
        /// When true, the associated column will be included in the output CSV
        /// </summary>
        public bool IsChecked
        {
            get { return _isChecked; }
            set
            {
                // Skipping unchanged values avoids needless parent notifications and change
                // events.
                if (_isChecked == value)
                    return;

                _isChecked = value;
                // The parent is notified before this item's own change event, so the aggregate
                // state is refreshed first.
                _parent.RaiseAdditionalDataAllCheckedPropertyChanged();
                OnPropertyChanged(nameof(IsChecked));
            }
        }


        #endregion

        public AdditionalDataColumnVM(string name, string displayName, FormatResultsVM parent, bool isChecked = false)
        {
            Name = name;
            DisplayName = displayName;
            _parent = parent;
            // Set through the property, so a true initial value already notifies the parent; the
            // parent must be non-null here.
            IsChecked = isChecked;
        }
    }
}
