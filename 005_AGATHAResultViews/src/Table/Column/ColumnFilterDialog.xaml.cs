/*
 * Lets a user edit one table column's filters on working copies and write them back to the column
 * only when asked. The constructor clones the column's filters, or adds one new filter if there
 * are none. It mirrors the column's And/Or mode onto two radio buttons and binds the view to the
 * dialog itself. Collection-change handling connects each filter's remove request to its deletion
 * and refreshes MoreThanOne. Validate reports the first filter error, and UpdateFilter replaces
 * the column's filters with the trimmed, valid copies, takes the mode from the radio buttons and
 * asks the column to apply them.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Collections.Generic;
using DataAccess.Services;
using AGATHA_Resources;
using AGATHA_ResultViews.Table.Filter;
using System.Windows.Controls;

namespace AGATHA_ResultViews.Table.Column
{
    /// <summary>
    /// Interaction logic for ColumnFilterDialog.xaml
    /// </summary>
    internal partial class ColumnFilterDialog : UserControl, IValidateDialog, INotifyPropertyChanged
    {
        #region Static fields

        /// <summary>
        /// Wrapped in a ReadOnlyCollection so no caller can change the shared two entries.
        /// </summary>
        public static readonly System.Collections.Generic.IList<string> SelectedModesWithPathList =
          new System.Collections.ObjectModel.ReadOnlyCollection<string>(new List<string>
                                                             {
                                                               "In List",
                                                               "Not In List"
                                                             });

        #endregion

        #region Fields

        private const int FieldFilterWindowMinWidth = 280;
        private const int FilterPathMargin = 20;
        private const string ManageFiltersTitle = "Manage Filters";
        private ColumnVM _column;
        #endregion

        #region Properties

        public ObservableCollection<FilterVM> Filters { get; private set; }

        public ICommand AddFilterCommand { get; private set; }

        public string ColumnName { get { return _column.ColumnName; } }

        public bool MoreThanOne { get { return Filters.Count > 1; } }

        #endregion // Properties

        #region Constructor

        public ColumnFilterDialog(ColumnVM cvm)
        {
            InitializeComponent();

            _column = cvm;
            Filters = new ObservableCollection<FilterVM>();
            // Subscribed before the copying loop, so every cloned filter gets its remove handler
            // through Filters_CollectionChanged.
            Filters.CollectionChanged += Filters_CollectionChanged;
            foreach (FilterVM filter in _column.Filters)
            {
                // Clones are edited, so the column's own filters stay as they were until
                // UpdateFilter runs.
                Filters.Add(filter.Clone());
            }
            // A column with no filters still opens with one blank filter to fill in.
            if (Filters.Count == 0)
                Filters.Add(_column.GetNewFilter());

            // Any other mode leaves both radio buttons unchecked.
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

            // Set last so that bindings to Filters, AddFilterCommand, ColumnName and MoreThanOne
            // resolve against this control once everything is in place.
            DataContext = this;
        }

        void Filters_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Added filters get the remove handler and removed ones lose it, so a filter that has
            // left the list no longer reaches this dialog.
            if (e.NewItems != null)
            {
                foreach (object item in e.NewItems)
                {
                    ((FilterVM)item).OnRequestRemove += filter_OnRequestRemove;
                }
            }
            if (e.OldItems != null)
            {
                foreach (object item in e.OldItems)
                {
                    ((FilterVM)item).OnRequestRemove -= filter_OnRequestRemove;
                }
            }
            // Any change can move Count across one, for example from 2 to 1 after a removal, so
            // MoreThanOne is raised on every change.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs("MoreThanOne"));
            }
        }

        void filter_OnRequestRemove(object sender, EventArgs e)
        {
            // A sender that is not a FilterVM is ignored.
            FilterVM fvm = sender as FilterVM;
            if (fvm != null)
            {
                Filters.Remove(fvm);
            }
        }

        private void OnAddFilter()
        {
            Filters.Add(_column.GetNewFilter());
        }

        #endregion // Constructor


        #region IValidateDialog Members

        public bool HasError
        {
            get { return Filters.FirstOrDefault(f => f.HasError) != null; }
        }

        public string ErrorMessage
        {
            get
            {
                // Only the first failing filter's message is returned; with three filters where
                // the second and third fail, the second one's message is used.
                var filter = Filters.FirstOrDefault(f => f.HasError);
                if (filter == null)
                    return string.Empty;
                return filter.ErrorMessage;
            }
        }

        public void UpdateFilter(bool notify = true)
        {
            // Emptied first so the column ends up holding only the filters kept below, in the
            // dialog's order.
            ResourcesUtils.ClearObservableCollection(_column.Filters);
            foreach (var filter in Filters)
            {
                if (!string.IsNullOrEmpty(filter.FilterString))
                    filter.FilterString = filter.FilterString.Trim();
                // Invalid filters are left out rather than blocking, so the column can end up with
                // no filters.
                if (filter.IsValid)
                    _column.Filters.Add(filter);
            }
            // If neither button is checked, the column keeps its previous mode.
            if (_andRB.IsChecked != null && _andRB.IsChecked.Value)
                _column.FilterMode = ColumnFilterMode.And;
            else if (_orRB.IsChecked != null && _orRB.IsChecked.Value)
                _column.FilterMode = ColumnFilterMode.Or;

            // The notify flag is passed straight to the column.
            _column.UpdateFilter(notify);
        }

        #endregion IValidateDialog Members


        #region IDisposable Members

        public void Dispose()
        {
            if (Filters != null)
            {
                Filters.Clear();
                // Afterwards Filters is null, so a second Dispose does nothing.
                Filters = null;
            }
        }

        #endregion IDisposable Members


        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion INotifyPropertyChanged Members

        #region IValidateDialog Members


        public bool Validate(out string error)
        {
            // On success the error is null; otherwise it carries the first failing filter's
            // message.
            if (HasError)
            {
                error = ErrorMessage;
                return false;
            }
            error = null;
            return true;
        }

        #endregion
    }
}
