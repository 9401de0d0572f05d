/*
 * Hosts a dialog for editing the filters of several table columns at once, each row pairing a
 * chosen column with its own ColumnFilterDialog. The view model starts with one row per current
 * column that already has filters, or a single empty row if none do. Validate gathers distinct
 * error messages from every row's settings. UpdateFilters then empties the filters of all of the
 * table's columns, reapplies each row's settings and asks the table to filter and sort again.
 * Dispose releases every row's settings.
 */
using AGATHA_ResultViews.Table.Column;
using DataAccess.Services;
using System.Collections.Generic;
using System.Windows.Controls;
using AGATHA_Resources;
using System.Collections.ObjectModel;
using System.Windows.Input;
using System.Linq;
using AGATHA_ResultViews.Table.Filter;
namespace AGATHA_ResultViews.Table
{
    /// <summary>
    /// Interaction logic for ManageFilterDialog.xaml
    /// </summary>
internal partial class ManageFilterDialog : UserControl, IValidateDialog
    {
        private ManageFilterDialogVM _vm;

        public ManageFilterDialog(TableVM table)
        {
            this._vm = new ManageFilterDialogVM(table);
            InitializeComponent();
            this.DataContext = this._vm;
        }

        public void UpdateFilters()
        {
            this._vm.UpdateFilters();
        }
        public bool Validate(out string error)
        {
            return this._vm.Validate(out error);
        }
        /// <summary>
        /// Clearing _vm after disposing makes a second call do nothing.
        /// </summary>
        public void Dispose()
        {
            if (this._vm != null)
            {
                this._vm.Dispose();
                this._vm = null;
            }
        }

        /// <summary>
        /// Owns the filter rows; Columns is a copy of the table's current columns taken at
        /// construction and shared by every row as its choice list.
        /// </summary>
        internal class ManageFilterDialogVM : DisposableVM
        {
            private readonly TableVM _table;

            public List<ColumnVM> Columns { get; private set; }
            public ObservableCollection<ColumnFilterEntryVM> Entries { get; private set; }
            public ICommand CreateNewCommand { get; private set; }
            public ICommand ClearCommand { get; private set; }
            public ManageFilterDialogVM(TableVM table)
            {
                this._table = table;
                this.Columns = table.CurrentColumns.ToList();
                this.Entries = new ObservableCollection<ColumnFilterEntryVM>();
                this.CreateNewCommand = new GenericCommand(this.OnCreateNew, true);
                this.ClearCommand = new GenericCommand(this.OnClear, true);
                // Pre-fills a row for each column that already has filters; setting CurrentColumn
                // creates that row's ColumnFilterDialog for the column.
                foreach (var col in this.Columns)
                {
                    if (col.FilterCount > 0)
                    {
                        this.Entries.Add(new ColumnFilterEntryVM(this)
                        {
                            CurrentColumn = col,
                        });
                    }
                }
                // Ensures the dialog opens with at least one row.
                if (this.Entries.Count == 0)
                {
                    this.OnCreateNew();
                }
            }
            private void OnCreateNew()
            {
                this.Entries.Add(new ColumnFilterEntryVM(this));
            }
            /// <summary>
            /// Leaves exactly one blank row after clearing.
            /// </summary>
            private void OnClear()
            {
                ResourcesUtils.ClearObservableCollection(this.Entries);
                this.OnCreateNew();
            }

            public bool Validate(out string error)
            {
                // A set drops duplicates, so several rows with the same problem report it once;
                // rows with no column chosen are skipped.
                HashSet<string> set = new HashSet<string>();
                foreach (var entry in this.Entries)
                {
                    string msg;
                    if (entry.FilterSettings != null)
                    {
                        if (!entry.FilterSettings.Validate(out msg))
                            set.Add(msg);
                    }
                }
                if (set.Count > 0)
                {
                    // Example: messages X and Y give the heading line followed by X and Y, each on
                    // its own line.
                    error = "Please fix the following error(s):\n" + string.Join("\n", set);
                    return false;
                }
                error = null;
                return true;
            }
            public void UpdateFilters()
            {
                // Filters are wiped on all of the table's columns, including ones not offered in
                // the dialog, so the rows become the complete filter set.
                foreach (var col in _table.AllColumns)
                {
                    if (col.Filters.Count > 0)
                    {
                        ResourcesUtils.ClearObservableCollection(col.Filters);
                    }
                }
                foreach (var entry in this.Entries)
                {
                    if (entry.FilterSettings != null)
                    {
                        // Each row with a chosen column writes its settings back into that
                        // column's filters.
                        entry.FilterSettings.UpdateFilter(false);
                    }
                }
                // A single refresh after all rows are applied, rather than one per row.
                _table.UpdateFilterAndSort();
            }
            protected override void OnDispose()
            {
                // Each row's settings are disposed before the rows are dropped.
                if (this.Entries != null && this.Entries.Count > 0)
                {
                    foreach (var e in this.Entries)
                    {
                        if (e.FilterSettings != null)
                            e.FilterSettings.Dispose();
                    }
                    this.Entries.Clear();
                }
                base.OnDispose();
            }
        }


        /// <summary>
        /// One row of the dialog: a column picker over the parent's Columns and the filter settings
        /// for the chosen column.
        /// </summary>
        internal class ColumnFilterEntryVM : BaseVM
        {
            private readonly ManageFilterDialogVM _parent;

            private ColumnVM _currentColumn;
            private ColumnFilterDialog _filterSettings;
            public List<ColumnVM> Columns { get { return this._parent.Columns; } }
            public ICommand RemoveCommand { get; private set; }
            public ColumnFilterEntryVM(ManageFilterDialogVM parent)
            {
                this._parent = parent;
                // The row removes itself from the parent's Entries, so Validate and UpdateFilters
                // no longer see it.
                this.RemoveCommand = new GenericCommand(() =>
                {
                    this._parent.Entries.Remove(this);
                }, true);
            }

            public ColumnVM CurrentColumn
            {
                get { return this._currentColumn; }
                set
                {
                    // Reselecting the same column keeps the current settings; a different column
                    // gets a fresh ColumnFilterDialog, and null clears them.
                    if (this._currentColumn != value)
                    {
                        this._currentColumn = value;
                        if (this._currentColumn == null)
                        {
                            this.FilterSettings = null;
                        }
                        else
                        {
                            this.FilterSettings = new ColumnFilterDialog(this._currentColumn);
                        }
                        OnPropertyChanged("CurrentColumn", "FilterSettings");
                    }
                }
            }

            public ColumnFilterDialog FilterSettings
            {
                get { return this._filterSettings; }
                private set
                {
                    // The replaced dialog is disposed before the new one is stored, so a row holds
                    // at most one live settings object.
                    if (this._filterSettings != null)
                        this._filterSettings.Dispose();
                    this._filterSettings = value;
                    OnPropertyChanged("FilterSettings");
                }
            }
        }
    }
}
