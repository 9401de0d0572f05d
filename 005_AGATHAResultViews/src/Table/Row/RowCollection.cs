using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;

namespace AGATHA_ResultViews.Table.Row
{
    /// <summary>
    /// The rows a table shows, in their shown order, with the rows the user selected. Selection
    /// changes raise SelectionChanged and RowsSelectionChanged; a new set of rows raises one Reset.
    /// </summary>
    public class RowCollection : ObservableCollection<RowVM>
    {
        private readonly List<RowVM> _selectedRows = new List<RowVM>();

        public RowCollection()
        {
            SelectedRows = new ReadOnlyCollection<RowVM>(_selectedRows);
        }

        /// <summary>
        /// The selected rows in the order they were selected.
        /// </summary>
        public ReadOnlyCollection<RowVM> SelectedRows { get; }

        public int SelectionCount => _selectedRows.Count;

        /// <summary>
        /// The anchor row of a Shift range.
        /// </summary>
        public RowVM FocusedRow { get; set; }

        public event EventHandler SelectionChanged;

        public event EventHandler<RowsSelectionChangedEventArgs> RowsSelectionChanged;

        /// <summary>
        /// Replaces the shown rows. Selected rows that are no longer shown stay selected, so a
        /// filter does not lose the user's selection.
        /// </summary>
        public void Reset(IEnumerable<RowVM> rows)
        {
            Items.Clear();
            foreach (var row in rows)
            {
                Items.Add(row);
            }
            OnPropertyChanged(new PropertyChangedEventArgs("Count"));
            OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        /// <summary>
        /// Tells the views to read the rows again; with clearSelection the selection is dropped as
        /// well.
        /// </summary>
        public void Refresh(bool clearSelection)
        {
            if (clearSelection)
            {
                ClearSelection();
            }
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        public void SetSelection(RowVM row)
        {
            SetSelection(row == null ? new RowVM[0] : new[] { row });
        }

        /// <summary>
        /// The given rows become the whole selection.
        /// </summary>
        public void SetSelection(IEnumerable<RowVM> rows)
        {
            var newRows = rows.Where(r => r != null).Distinct().ToList();
            foreach (var row in _selectedRows)
            {
                row.IsSelected = false;
            }
            _selectedRows.Clear();
            foreach (var row in newRows)
            {
                row.IsSelected = true;
                _selectedRows.Add(row);
            }
            RaiseSelectionChanged();
        }

        /// <summary>
        /// Adds the rows to the selection; rows already selected keep their place.
        /// </summary>
        public void AddToSelection(IEnumerable<RowVM> rows)
        {
            foreach (var row in rows.Where(r => r != null && !r.IsSelected).Distinct().ToList())
            {
                row.IsSelected = true;
                _selectedRows.Add(row);
            }
            RaiseSelectionChanged();
        }

        public void Unselect(RowVM row)
        {
            if (row == null || !_selectedRows.Remove(row))
            {
                return;
            }
            row.IsSelected = false;
            RaiseSelectionChanged();
        }

        public void ClearSelection()
        {
            SetSelection(new RowVM[0]);
        }

        private void RaiseSelectionChanged()
        {
            OnPropertyChanged(new PropertyChangedEventArgs(nameof(SelectionCount)));
            SelectionChanged?.Invoke(this, EventArgs.Empty);
            RowsSelectionChanged?.Invoke(this, new RowsSelectionChangedEventArgs(_selectedRows.Count > 0));
        }
    }
}
