using AGATHA_ResultViews.Table.Column;
using AGATHA_ResultViews.Table.Row;
using AGATHA_Resources;
using DataAccess.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace AGATHA_ResultViews.Table.Filter
{
    /// <summary>
    /// A view-model for a filter on a particular column. This can contain the search criteria for the filter. 
    /// </summary>
    public abstract class FilterVM : BaseVM
    {
        protected string _selectedMode;
        private bool _hasError;
        private string _errorMessage;

        private GenericCommand<Object> _removeCommand;

        /// <summary>
        /// The unique modes for this filter. Each mode corresponds to a particular method
        /// of filtering a column (ie. containing, equals, etc)
        /// </summary>
        public abstract List<String> SupportedModes { get; }

        /// <summary>
        /// The string representing the search criteria. How this is parsed into an actual filter
        /// is based on the current mode and the value type of the column.
        /// </summary>
        public abstract string FilterString { get; set; }

        /// <summary>
        /// If the current filter settings can be used to filter the column.
        /// </summary>
        public abstract bool IsValid { get; }

        /// <summary>
        /// The currently selected filtering mode. This is set from one of the values from SupportedModes. 
        /// </summary>
        public string SelectedMode
        {
            get { return _selectedMode; }
            set
            {
                if (!SupportedModes.Contains(value))
                {
                    throw new Exception(String.Format("The selected mode \"{0}\" is not supported.", value));
                }

                // The mode is checked against SupportedModes before the change callback runs, so
                // subclasses only ever see a supported new mode; an unknown value throws and
                // leaves the current mode untouched.
                OnSelectedModeChanged(_selectedMode, value);
            }
        }

        /// <summary>
        /// Callback when the selected mode has changed.
        /// </summary>
        /// <param name="previousSelectedMode"></param>
        /// <param name="newSelectedMode"></param>
        protected virtual void OnSelectedModeChanged(string previousSelectedMode, string newSelectedMode)
        {
            _selectedMode = newSelectedMode;
            OnPropertyChanged("SelectedMode");
        }

        /// <summary>
        /// If this filter is currently in an error state. If so, this filter
        /// will not be used. 
        /// </summary>
        public Boolean HasError
        {
            get { return _hasError; }
            protected set
            {
                _hasError = value;
                OnPropertyChanged("HasError");

                // Clearing the error also blanks the message, so callers setting HasError = true
                // must set ErrorMessage afterwards, not before.
                if (!_hasError)
                {
                    ErrorMessage = String.Empty;
                }
            }
        }

        /// <summary>
        /// If this filter has an invalid state, the error message that should be shown. 
        /// </summary>
        public string ErrorMessage
        {
            get { return _errorMessage; }
            protected set
            {
                _errorMessage = value;
                OnPropertyChanged("ErrorMessage");
            }
        }

        /// <summary>
        /// Contains the filter, based on the current filter settings. This will be null
        /// if the filtering criteria is invalid. Each row is passed to this predicated,
        /// as best this returns a boolean value based on whether the row should show in the viewer. 
        /// </summary>
        /// <returns></returns>
        public abstract Predicate<RowVM> GetFilter(ColumnVM cvm);

        /// <summary>
        /// Returns a deep copy of the FilterVM, with the HasError and SelectedMode properites copied
        /// from this instance. 
        /// </summary>
        /// <returns></returns>
        public abstract FilterVM Clone();

        /// <summary>
        /// Request from this filter if it should be removed from the viewer.
        /// </summary>
        public event EventHandler OnRequestRemove;

        public event EventHandler OnAddFilePath;

        /// <summary>
        /// If the input is wrong, the data grid changes the size, which messes up with the binding, so it updates the binding by OnAddFilePath Event.
        /// </summary>
        public void SizeChange()
        {
            OnAddFilePath?.Invoke(this, EventArgs.Empty);
        }

        private void RequestRemove()
        {
            // With no subscriber the request is dropped silently.
            if (OnRequestRemove != null)
            {
                OnRequestRemove(this, new EventArgs());
            }
        }

        /// <summary>
        /// Command for requesting filter be removed. 
        /// </summary>
        public ICommand RemoveCommand
        {
            get
            {
                if (_removeCommand == null)
                {
                    // The command is created once on first access and then reused, so every
                    // binding shares one instance.
                    _removeCommand = new GenericCommand<Object>(delegate (Object param)
                    {
                        this.RequestRemove();
                    }
                    , null, true);
                }

                return _removeCommand;
            }
        }

        /// <summary>
        /// Factory method for creating and initializing the appropriate filter type, based
        /// on the type of column specified. 
        /// </summary>
        /// <param name="col"></param>
        /// <returns></returns>
        public static FilterVM CreateNewFilter(ColumnVM col, string columnName, IAnalysisResult _analysisResult, IDialogService _dialogService)
        {
            FilterVM fvm = null;
            // String and Bool columns both get a text filter; the column key picks the specialised
            // type, and any other key falls back to the plain StringFilterVM.
            switch (col.ValueType)
            {
                case SupportedColumnValueType.String:
                case SupportedColumnValueType.Bool:
                    {
                        if (col.ColumnKey == "probeset_id")
                            fvm = new ProbesetFilterVM(_analysisResult, _dialogService);
                        else if (col.ColumnKey == "SampleID")
                            fvm = new FilterFileVM(_analysisResult, _dialogService, columnName);
                        else if (col.ColumnKey == "affy_snp_id")
                            fvm = new SingleColumnFilterFileVM(_analysisResult, _dialogService, columnName);
                        else if (col.ColumnKey == "dbSNP_RS_ID")
                            fvm = new RSIDFilterVM(_analysisResult, _dialogService, columnName);
                        else
                            fvm = new StringFilterVM(_dialogService);

                        break;
                    }
                default:
                    {
                        // Any other value type is accepted only when the column reports itself
                        // numeric; otherwise no filter is built and the call throws.
                        if (col.IsNumericColumn)
                        {
                            fvm = new NumberFilterVM(col.ValueType);
                            break;
                        }

                        throw new Exception("Unsupported Column Type: " + col.ValueType);
                    }
            }

            return fvm;
        }
    }
}
