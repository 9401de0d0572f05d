using System;
using System.Windows.Input;

namespace AGATHA_Resources
{
    /// <summary>
    /// A command that runs an action while IsEnabled is true.
    /// </summary>
    public class GenericCommand : ICommand
    {
        private readonly Action _execute;
        private bool _isEnabled;

        public event EventHandler CanExecuteChanged;

        public GenericCommand(Action execute, bool enabled = true)
        {
            _execute = execute;
            _isEnabled = enabled;
        }

        public bool IsEnabled
        {
            get { return _isEnabled; }
            set
            {
                if (_isEnabled == value) return;
                _isEnabled = value;
                CanExecuteChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public bool CanExecute(object parameter)
        {
            return IsEnabled;
        }

        public void Execute(object parameter)
        {
            _execute?.Invoke();
        }
    }

    /// <summary>
    /// A command that hands its parameter to an action. It can execute while IsEnabled is true and
    /// the optional canExecute test accepts the parameter.
    /// </summary>
    public class GenericCommand<T> : ICommand
    {
        private readonly Action<T> _execute;
        private readonly Predicate<T> _canExecute;
        private bool _isEnabled;

        public event EventHandler CanExecuteChanged;

        public GenericCommand(Action<T> execute)
            : this(execute, null, true)
        {
        }

        public GenericCommand(Action<T> execute, Predicate<T> canExecute, bool enabled)
        {
            _execute = execute;
            _canExecute = canExecute;
            _isEnabled = enabled;
        }

        public bool IsEnabled
        {
            get { return _isEnabled; }
            set
            {
                if (_isEnabled == value) return;
                _isEnabled = value;
                CanExecuteChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public bool CanExecute(object parameter)
        {
            return IsEnabled && (_canExecute == null || _canExecute(ToParameter(parameter)));
        }

        public void Execute(object parameter)
        {
            _execute?.Invoke(ToParameter(parameter));
        }

        /// <summary>
        /// A parameter that is not a T (e.g. the text "True" from XAML for a bool) is converted.
        /// </summary>
        private static T ToParameter(object parameter)
        {
            if (parameter == null) return default(T);
            if (parameter is T value) return value;
            return (T)Convert.ChangeType(parameter, typeof(T));
        }
    }
}
