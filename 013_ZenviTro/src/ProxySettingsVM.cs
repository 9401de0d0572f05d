/*
 * Holds the proxy fields a settings view edits. Each setter stores the value and then calls
 * OnPropertyChanged with the property's exact name. Port is a string, as in ProxySettings.
 */
namespace ZenviTro
{
    using AGATHA_Resources;

    public class ProxySettingsVM : BaseVM
    {
        private bool _proxyEnabled;
        public bool ProxyEnabled
        {
            get
            {
                return _proxyEnabled;
            }
            set
            {
                _proxyEnabled = value;
                OnPropertyChanged("ProxyEnabled");
            }
        }

        private string _address;
        public string Address
        {
            get
            {
                return _address;
            }
            set
            {
                _address = value;
                OnPropertyChanged("Address");
            }
        }

        private string _port;
        public string Port
        {
            get
            {
                return _port;
            }
            set
            {
                _port = value;
                OnPropertyChanged("Port");
            }
        }

        private string _user;
        public string User
        {
            get
            {
                return _user;
            }
            set
            {
                _user = value;
                OnPropertyChanged("User");
            }
        }

        /// <summary>
        /// Kept as plain text in memory; ProxySettings.SaveProxySettings encrypts a non-empty
        /// password before it is written to configuration.
        /// </summary>
        private string _password;
        public string Password
        {
            get
            {
                return this._password;
            }
            set
            {
                this._password = value;
                this.OnPropertyChanged("Password");
            }
        }
    }
}
