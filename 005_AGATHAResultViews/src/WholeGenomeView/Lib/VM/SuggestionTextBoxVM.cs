using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;
using AGATHA_Resources;
using DataAccess;

namespace AGATHA_ResultViews.WholeGenomeView.Lib.VM
{
    /// <summary>
    /// Search box with suggestions: each change of SearchText starts a search (prepared on the
    /// caller's thread, run in the background) whose results replace Results when it ends, unless
    /// a newer search started meanwhile. The text matches as "*text*" unless it holds a wildcard.
    /// </summary>
    public abstract class SuggestionTextBoxVM : BaseVM
    {
        private readonly object _syncObject = new object();
        private string _searchText;
        private SuggestionResultVM _selectedResult;
        private bool _isSearching;
        private int _searchVersion;
        private List<SuggestionResultVM> _pendingResults = new List<SuggestionResultVM>();

        protected SuggestionTextBoxVM()
        {
            Results = new SuggestionResultCollection();
            SelectResultCommand = new GenericCommand<SuggestionResultVM>(SelectResult);
        }

        public SuggestionResultCollection Results { get; }

        public ICommand SelectResultCommand { get; }

        public string SearchText
        {
            get => _searchText;
            set
            {
                if (SetField(ref _searchText, value))
                {
                    StartSearch();
                }
            }
        }

        public SuggestionResultVM SelectedResult
        {
            get => _selectedResult;
            set => SetField(ref _selectedResult, value);
        }

        public bool IsSearching
        {
            get => _isSearching;
            private set => SetField(ref _isSearching, value);
        }

        /// <summary>
        /// Sets the text without searching, e.g. to show the current location.
        /// </summary>
        public void SetSearchTextWithoutSearch(string text)
        {
            _searchText = text;
            OnPropertyChanged(nameof(SearchText));
        }

        /// <summary>
        /// Goes to the given result; null means the typed text was confirmed without a pick.
        /// </summary>
        public void SelectResult(SuggestionResultVM result)
        {
            SelectedResult = result;
            OnResultSelected(result);
        }

        /// <summary>
        /// Runs the search for the current text; the returned task ends when Results is updated.
        /// </summary>
        public Task StartSearch()
        {
            var text = _searchText ?? string.Empty;
            int version;
            lock (_syncObject)
            {
                version = ++_searchVersion;
                _pendingResults = new List<SuggestionResultVM>();
            }

            if (string.IsNullOrWhiteSpace(text))
            {
                Publish(version, new List<SuggestionResultVM>());
                return Task.CompletedTask;
            }

            var pattern = text.Trim();
            if (pattern.IndexOf('*') < 0 && pattern.IndexOf('?') < 0)
            {
                pattern = "*" + pattern + "*";
            }

            var searchParameter = new SearchParameter(text, Utils.GetStringPredicate(pattern));
            OnPrepareSearch(searchParameter);
            IsSearching = true;
            return Task.Run(() =>
            {
                List<SuggestionResultVM> results;
                try
                {
                    OnSearchInBackground(searchParameter);
                }
                finally
                {
                    lock (_syncObject)
                    {
                        results = _pendingResults;
                    }

                    Publish(version, results);
                }
            });
        }

        private void Publish(int version, List<SuggestionResultVM> results)
        {
            lock (_syncObject)
            {
                // results of a search that a newer one replaced are dropped
                if (version != _searchVersion)
                {
                    return;
                }

                Results.Clear();
                Results.AddRange(results);
            }

            IsSearching = false;
            Results.Refresh();
        }

        protected void AddSearchResult(SuggestionResultVM result)
        {
            lock (_syncObject)
            {
                _pendingResults.Add(result);
            }
        }

        protected abstract void OnPrepareSearch(SearchParameter searchParameter);

        protected abstract void OnSearchInBackground(SearchParameter searchParameter);

        protected abstract void OnResultSelected(SuggestionResultVM result);
    }
}
