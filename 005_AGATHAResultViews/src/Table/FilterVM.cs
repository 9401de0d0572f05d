/*
 * Abstract base for a table column filter's view model. Subclasses supply the mode list, the
 * filter text, validity and a row predicate built for a given column. This class guards mode
 * changes, tracks the error state, and raises remove and resize events for whatever holds the
 * filter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Input;
using AGATHA_Library;
using AGATHA_Resources;

namespace AGATHA_ResultViews.Table
{
    public abstract class FilterVM : BaseVM
    {
        public abstract List<string> SupportedModes { get; }
        protected string _selectedMode;
        public string SelectedMode
        {
            get
            {
                return _selectedMode;
            }
            set
            {
                // A mode outside SupportedModes throws before anything changes, so the virtual
                // hook below only ever receives a supported value.
                if (!SupportedModes.Contains(value))
                {
                    throw new Exception($"The selected mode \"{value}\" is not supported.");
                }
                OnSelectedModeChanged(_selectedMode, value);
            }
        }
        /// <summary>
        /// The setter stores nothing itself. An override must either call this or store
        /// _selectedMode and raise the change on its own.
        /// </summary>
        protected virtual void OnSelectedModeChanged(string previousSelectedMode, string newSelectedMode)
        {
            _selectedMode = newSelectedMode;
            OnPropertyChanged(nameof(SelectedMode));
        }

        private bool _hasError;
        public bool HasError
        {
            get
            {
                return _hasError;
            }
            protected set
            {
                _hasError = value;
                OnPropertyChanged();
                // Clearing the flag also clears the message, so callers set HasError = true before
                // writing ErrorMessage, never after.
                if(!_hasError)
                {
                    ErrorMessage = string.Empty;
                }
            }
        }

        private string _errorMessage;
        public string ErrorMessage
        {
            get
            {
                return _errorMessage;
            }
            protected set
            {
                _errorMessage = value;
                OnPropertyChanged();
            }
        }

        public event EventHandler OnRequestRemove;

        private void RequestRemove()
        {
            EventHandler handler = this.OnRequestRemove;
            if (handler != null)
                handler(this, EventArgs.Empty);
        }

        private GenericCommand<object> _removeCommand;
        public ICommand RemoveCommand
        {
            get
            {
                // Built on first access and then reused. Executing it raises OnRequestRemove with
                // this filter as the sender.
                return _removeCommand ?? (_removeCommand = new GenericCommand<object>((param) =>
                {
                    RequestRemove();
                }));
            }
        }

        public abstract string FilterString { get; set; }    

        /// <summary>
        /// Indicating whether we can apply this filter
        /// </summary>
        public abstract bool IsValid { get; }

        public event EventHandler OnAddFilePath;

        public void SizeChange()
        {
            this.OnAddFilePath?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Create a row predicate
        /// </summary>
        public abstract Predicate<RowVM> GetFilter(ColumnVM cvm);

        public abstract FilterVM Clone();

        protected FilterVM()
        {

        }
    }
}
