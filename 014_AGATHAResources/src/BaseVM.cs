using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace AGATHA_Resources
{
    /// <summary>
    /// Base of the view models: raises PropertyChanged for one or several property names.
    /// </summary>
    public class BaseVM : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Without an argument the name of the calling property is used.
        /// </summary>
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Raises PropertyChanged once for each name, in the order given.
        /// </summary>
        protected void OnPropertyChanged(params string[] propertyNames)
        {
            if (propertyNames == null) return;
            foreach (var propertyName in propertyNames)
            {
                OnPropertyChanged(propertyName);
            }
        }

        /// <summary>
        /// Stores value in field and raises PropertyChanged. Returns false, and raises nothing,
        /// when the field already holds an equal value.
        /// </summary>
        protected bool SetField<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(field, value)) return false;
            field = value;
            OnPropertyChanged(propertyName);
            return true;
        }
    }
}
