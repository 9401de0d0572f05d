/*
 * Pairs the search text with a predicate that tests candidate strings. The predicate field is
 * volatile, so a replacement set on one thread is seen by readers on other threads.
 */
using System;
using System.Threading;

namespace AGATHA_ResultViews.WholeGenomeView.Lib.VM
{
    public class SearchParameter
    {
        public CancellationToken CancelToken => _cancelToken;

        public string SearchText { get; set; }
        
        private readonly CancellationToken _cancelToken;

        private volatile Predicate<string> _searchPredicate;

        public SearchParameter(string searchText, Predicate<string> searchPredicate)
        {
            SearchText = searchText;
            _searchPredicate = searchPredicate;
        }

        public Predicate<string> SearchPredicate
        {
            get => _searchPredicate;
            set => _searchPredicate = value;
        }
    }
}
