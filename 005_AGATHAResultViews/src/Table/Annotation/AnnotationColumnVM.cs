/*
 * Holds one annotation column's internal name, display label and checked state. Each change to the
 * checked state notifies the owning selection view model first and then raises its own IsChecked
 * notification.
 */
using AGATHA_Resources;

namespace AGATHA_ResultViews.Table.Annotation
{
    public class AnnotationColumnVM : BaseVM
    {
        private readonly AnnotationSelectionVM _parent;
        private bool _isChecked;
        public string Name { get; private set; }
        public string DisplayName { get; private set; }

        public bool IsChecked
        {
            get { return _isChecked; }
            set
            {
                // An unchanged value returns early, so neither the parent nor bindings hear about
                // a set that changes nothing.
                if (_isChecked == value)
                    return;

                _isChecked = value;
                _parent.RaiseIsCheckedPropertyChanged();
                OnPropertyChanged("IsChecked");
            }
        }

        public AnnotationColumnVM(string name, string displayName, AnnotationSelectionVM parent, bool isChecked = false)
        {
            Name = name;
            DisplayName = displayName;
            _parent = parent;
            _isChecked = isChecked;
        }
    }
}
