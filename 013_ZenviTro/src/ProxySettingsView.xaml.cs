using System.Windows;
using System.Windows.Controls;

namespace ZenviTro
{
    /// <summary>
    /// Proxy editor for a ProxySettingsVM. A PasswordBox does not bind, so the password is copied
    /// from the view model when the data context is set and back on each change.
    /// </summary>
    public partial class ProxySettingsView : UserControl
    {
        public ProxySettingsView()
        {
            InitializeComponent();
            DataContextChanged += OnDataContextChanged;
        }

        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            var vm = DataContext as ProxySettingsVM;
            passwordBox.Password = vm?.Password ?? string.Empty;
        }

        private void OnPasswordChanged(object sender, RoutedEventArgs e)
        {
            if (DataContext is ProxySettingsVM vm)
            {
                vm.Password = passwordBox.Password;
            }
        }
    }
}
