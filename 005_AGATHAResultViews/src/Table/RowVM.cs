/*
 * Holds one table row: its ID, its row index and its cell values. It also tracks filter, sort and
 * selection state, and only the selection change raises a property-change notification for
 * bindings.
 */
using AGATHA_Resources;

namespace AGATHA_ResultViews.Table
{
    public class RowVM : BaseVM
    {
        private bool _isSelected;
        public readonly string ID;
        public readonly int RowIndex;

        public RowVM(string id, int rowIndex)
        {
            this.ID = id;
            this.RowIndex = rowIndex;
        }

        public virtual RowVM Clone()
        {
            // The clone gets the same Values array reference rather than a copy. IsSelected,
            // PassedFilter and LastSortIndex start at their defaults.
            return new RowVM(ID, RowIndex) { Values = Values };
        }

        internal int LastSortIndex { get; set; }
        public bool PassedFilter { get; set; }
        public object[] Values { get; set; }
        public bool IsSelected
        {
            get { return _isSelected; }
            // Setting the same value again returns early, so bound views see IsSelected change
            // only on an actual transition.
            set
            {
                // check to see if the value has changed
                if (_isSelected == value)
                {
                    return;
                }

                _isSelected = value;

                OnPropertyChanged("IsSelected");
            }
        }
    }
}
