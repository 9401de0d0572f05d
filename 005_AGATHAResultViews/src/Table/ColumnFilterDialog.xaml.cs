/*
 * Lets the user edit a column's filters on clones, so the column itself changes only when
 * UpdateFilter copies them back. The constructor clones each of the column's filters into Filters,
 * or adds one new filter when the column has none, and checks the And or Or radio button to match
 * the column's mode. Filters_CollectionChanged hooks each added filter's remove request to
 * filter_OnRequestRemove and re-announces MoreThanOne after every change. Validate reports the
 * first filter error, and UpdateFilter trims the filters, keeps only the valid ones and applies
 * them to the column.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows;
using AGATHA_Library;
using AGATHA_Resources;

namespace AGATHA_ResultViews.Table
{
    // Represents an Excel-like column filter dialog (triggered by the button at the top of each column)
    internal partial class ColumnFilterDialog : INotifyPropertyChanged, IValidateDialog
    {
        /// <summary>
        /// Exposed as a read-only collection, so callers can read these two mode names but cannot
        /// add or remove entries.
        /// </summary>
        static public readonly IList<string> SelectedModesWithPathList = new ReadOnlyCollection<string>(
             new List<string>
             {
                 "In List",
                 "Not In List"
             });

        private const int FieldFilterWindowMinWidth = 280;
        private const int FilterPathMargin = 20;
        private const string ManageFiltersTitle = "Manage Filters";
        private readonly ColumnVM _column;

        public ObservableCollection<FilterVM> Filters { get; private set; }
        public System.Windows.Input.ICommand AddFilterCommand { get; private set; }
        public string ColumnName { get { return _column.ColumnName; } }
        public bool MoreThanOne { get { return Filters.Count > 1; } }

        public event PropertyChangedEventHandler PropertyChanged;

        #region Constructor
        public ColumnFilterDialog(ColumnVM cvm)
        : base()
        {
            InitializeComponent();
            _column = cvm;

            Filters = new ObservableCollection<FilterVM>();
            // Subscribed before the clones are added, so each clone gets its remove-request
            // handler through Filters_CollectionChanged.
            Filters.CollectionChanged += new NotifyCollectionChangedEventHandler(Filters_CollectionChanged);

            // Clone the filters from the column to allow edition
            foreach (FilterVM fvm in _column.Filters)
            {
                Filters.Add(fvm.Clone());
            }
            if (Filters.Count == 0)
            {
                // With no filters on the column, one new filter from the column is added so the
                // dialog always opens with at least one filter.
                Filters.Add(_column.GetNewFilter());
            }
            
            // Any mode other than Or or And checks neither button here.
            switch (_column.FilterMode)
            {
                case ColumnFilterMode.Or:
                    _orRB.IsChecked = true;
                    break;
                case ColumnFilterMode.And:
                    _andRB.IsChecked = true;
                    break;
            }

            AddFilterCommand = new GenericCommand(OnAddFilter, true);

            DataContext = this;
        }

        // Notified when a filter is added/removed from the list
        private void Filters_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // New item: subscribe to remove event
            if (e.NewItems != null)
            {
                foreach (FilterVM fvm in e.NewItems)
                {
                    fvm.OnRequestRemove += new EventHandler(filter_OnRequestRemove);
                }
            }

            // Removed item: unsubscribe from remove event
            if (e.OldItems != null)
            {
                foreach (FilterVM fvm in e.OldItems)
                {
                    fvm.OnRequestRemove -= filter_OnRequestRemove;
                }
            }

            // MoreThanOne is computed from Filters.Count, so it is re-announced after every add or
            // remove; going from 2 filters to 1, for example, makes bindings read false.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs("MoreThanOne"));
            }
        }

        // Remove request from one of the FilterVM object
        private void filter_OnRequestRemove(object sender, EventArgs e)
        {
            FilterVM filter = sender as FilterVM;
            if (filter != null)
            {
                // Removing the filter raises Filters_CollectionChanged, which unsubscribes this
                // handler from it.
                Filters.Remove(filter);
            }
        }

        // Add a new filter at the end of the list
        private void OnAddFilter()
        {
            Filters.Add(_column.GetNewFilter());
        }
        #endregion //Constructor

        #region Error validation
        // True if any filter in the list has an error
        public bool HasError
        {
            get
            {
                // Same as Any: true as soon as one filter reports an error, false for an empty
                // list.
                return Filters.FirstOrDefault(f => f.HasError) != null;
            }
        }

        // Returns the first error found
        public string ErrorMessage
        {
            get
            {
                // Uses the same first-failing-filter search as HasError, so the message belongs to
                // the filter that made HasError true.
                FilterVM filter = Filters.FirstOrDefault(f => f.HasError);
                if (filter == null)
                {
                    return string.Empty;
                }
                return filter.ErrorMessage;
            }
        }
        #endregion //Error validation

        #region Public methods

        //Copies the valid filters to the column and applies them
        public void UpdateFilter(bool notify = true)
        {
            // The column's list is emptied and rebuilt from the dialog's copies, so filters
            // removed in the dialog also disappear from the column.
            AGATHA_Resources.ResourcesUtils.ClearObservableCollection(_column.Filters);
            foreach (FilterVM fvm in Filters)
            {
                // Trimming happens before the IsValid check, so validity is judged on the trimmed
                // text; null or empty strings are left unchanged.
                if (!string.IsNullOrEmpty(fvm.FilterString))
                {
                    fvm.FilterString = fvm.FilterString.Trim();
                }
                if (fvm.IsValid)
                {
                    // The dialog's own instances are handed to the column, not new clones of them.
                    _column.Filters.Add(fvm);
                }
            }

            // If neither button is checked, the column keeps its previous mode.
            if (_andRB.IsChecked.HasValue && _andRB.IsChecked.Value) { _column.FilterMode = ColumnFilterMode.And; }
            else if (_orRB.IsChecked.HasValue && _orRB.IsChecked.Value) { _column.FilterMode = ColumnFilterMode.Or; }

            _column.UpdateFilter(notify); // to trigger sorting and filtering
        }

        //Clears the dialog's filter list
        public void Dispose()
        {
            // The null check makes a second Dispose call do nothing.
            if (Filters != null)
            {
                Filters.Clear();
                Filters = null;
            }
        }
        #endregion //Public methods

        #region IValidateDialog
        public bool Validate(out string error)
        {
            if (HasError)
            {
                error = ErrorMessage;
                return false;
            }
            // On success the error is null rather than an empty string.
            error = null;
            return true;
        }
        #endregion // IValidateDialog
    }
}
