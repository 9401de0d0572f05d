/*
 * Puts the IDs of a table's selected rows on the clipboard as a WPF command. The constructor
 * subscribes to the collection's selection event, and each change recomputes whether any row is
 * selected. CanExecuteChanged is raised only when that answer actually changes.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using AGATHA_ResultViews.Table.Row;

namespace AGATHA_ResultViews.CNPlot {
    public class CopySelectedIdsCommand : ICommand {
        readonly Table.ITableVM _source;
        bool _isItemsSelected;

        bool IsItemsSelected {
            get => _isItemsSelected;
            set {
                if(_isItemsSelected == value) {
                    return;
                }

                _isItemsSelected = value;
                OnCanExecuteChanged();
            }
        }

        public CopySelectedIdsCommand(Table.ITableVM source) {
            _source = source;
            _source.Collection.SelectionChanged += CollectionOnSelectionChanged;
        }

        void CollectionOnSelectionChanged(object sender, EventArgs eventArgs) {
            IsItemsSelected = _source.Collection.SelectedRows.Any();
        }

        public bool CanExecute(object parameter) {
            // Returns the cached flag, so it stays false until the first selection change, even if
            // rows were already selected.
            return _isItemsSelected;
        }

        public void Execute(object parameter) {
            var ids = _source.Collection.SelectedRows.Select(r => r.ID);
            // Puts one ID per line; for selected IDs 7 and 9 the clipboard text is 7, a newline,
            // then 9.
            Clipboard.SetDataObject(string.Join(Environment.NewLine, ids));
        }

        public event EventHandler CanExecuteChanged;

        protected virtual void OnCanExecuteChanged() {
            CanExecuteChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
