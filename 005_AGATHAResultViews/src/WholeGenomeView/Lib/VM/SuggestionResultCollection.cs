/*
 * Holds suggestion view models in a plain List and raises collection and Count change
 * notifications only when Refresh is called, since List's own Add and Remove raise nothing.
 */
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;

namespace AGATHA_ResultViews.WholeGenomeView.Lib.VM
{
    public class SuggestionResultCollection : List<SuggestionResultVM>, INotifyCollectionChanged, INotifyPropertyChanged
    {
        public event NotifyCollectionChangedEventHandler CollectionChanged;
        public event PropertyChangedEventHandler PropertyChanged;

        public SuggestionResultCollection() : base()
        {

        }

        public void Refresh()
        {
            // A Reset tells bound views to reread the whole list after any number of changes.
            CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
            OnPropertyChanged(nameof(Count));
        }

        void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
