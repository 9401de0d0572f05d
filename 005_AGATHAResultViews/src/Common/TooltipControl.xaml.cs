using AGATHA_ResultViews.Annotations;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Controls;

namespace AGATHA_ResultViews.Common
{
    /// <summary>
    /// Klasa reprezentuje dymek (tooltip) z listą nazw rekordów i parametrów służący do przedstawienia informacji o tabeli i wykresie
    /// </summary>
    public partial class TooltipControl : ToolTip, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Właściwość odpowiedzialna za zawartość danych prezentowanych
        /// w dymku (nazwa rekordu na wykresie, informacje o parametrze)
        /// </summary>
        public ObservableCollection<List<KeyValuePair<string, string>>> Data
        {
            get;
            set;
        }

        /// <summary>
        /// Metoda wstawia do dymka dane przekazane w zmiennej data
        /// </summary>
        /// <param name="data">Kolekcja par (para to nazwa wyświetlanego parametru oraz wartość tego parametru)</param>
        public void Update(List<KeyValuePair<string, string>> data)
        {
            // data must not be null. An empty list closes the tooltip, but Data is still replaced
            // below, so old values are not shown when it opens again.
            if(data.Count == 0) // race condition, sometimes we are hovering over a rect in the plot with no data (yet?)
            {
                IsOpen = false;
            }

            // After an update, Data holds exactly one list: the latest one passed in.
            Data.Clear();
            Data.Add(data);
            OnPropertyChanged(nameof(Data));
        }
        
        /// <summary>
        /// Konstruktor ustawia obiekt Data i w nim tworzy obiekt ObservableCollection.
        /// Następnie ustawiany jest DataContext
        /// </summary>
        public TooltipControl()
        {
            // Created before InitializeComponent, so bindings in the XAML find a collection rather
            // than null.
            Data = new ObservableCollection<List<KeyValuePair<string, string>>>();
            DataContext = this;
            InitializeComponent();
        }

        /// <summary>
        /// Metoda wykorzystuje event handler PropertyChanged
        /// </summary>
        /// <param name="propertyNames">Tablica typu string reprezentująca nazwę właściwości w modelu widoku</param>
        protected void OnPropertyChanged(params string[] propertyNames)
        {
            var handler = PropertyChanged;
            if (handler != null)
            {
                foreach (var propertyName in propertyNames)
                {
                    handler(this, new PropertyChangedEventArgs(propertyName));
                }
            }
        }
        
        [NotifyPropertyChangedInvocator]
        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        /// <summary>
        /// Metoda ustawia wartość pola w klasie oraz wywołuje metodę
        /// OnPropertyChanged().
        /// </summary>
        /// <typeparam name="T">Generyczny parametr oznaczający typ zmiennego przekazywanego do metody</typeparam>
        /// <param name="field">Pole którego wartość ma byc zmieniona (zmienna mająca taki sam typ jak parametr field</param>
        /// <param name="value">Wartość przekazywana w tej zmiennej przypisywana jest do pola field</param>
        /// <param name="propertyName">Nazwa właściwości w modelu widoku</param>
        /// <returns>false jeśli pola field oraz value są takie same w innym przypadku zwraca true</returns>
        protected virtual bool SetField<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
            {
                return false;
            }
            field = value;
            OnPropertyChanged(propertyName);
            return true;
        }
    }
}
