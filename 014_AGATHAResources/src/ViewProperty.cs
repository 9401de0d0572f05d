using System;
using System.Collections.Generic;

namespace AGATHA_Resources
{
    /// <summary>
    /// A value shared between view models; PropertyChanged is raised when Property is set to a
    /// different value.
    /// </summary>
    public class ViewProperty<T>
    {
        private T _property;

        public event Action PropertyChanged;

        public ViewProperty()
        {
        }

        public ViewProperty(T property)
        {
            _property = property;
        }

        public T Property
        {
            get { return _property; }
            set
            {
                if (EqualityComparer<T>.Default.Equals(_property, value)) return;
                _property = value;
                PropertyChanged?.Invoke();
            }
        }
    }
}
