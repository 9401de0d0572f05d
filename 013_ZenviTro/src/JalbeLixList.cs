/*
 * Acts as a bindable row for one array: it keeps the source JalbeLixArray in ArrayData, with
 * separate copies of the values shown to the user. Most setters store the value and then call
 * OnPropertyChanged with a string that must match the property's name exactly. No code here copies
 * values between ArrayData and the other properties, so the two can differ until a caller syncs
 * them.
 */
namespace ZenviTro
{
    using AGATHA_Resources;


    public class JalbeLixList : BaseVM
    {
        /// <summary>
        /// Plain auto-property; replacing it calls no OnPropertyChanged.
        /// </summary>
        public JalbeLixArray ArrayData { get; set; }

        /// <summary>
        /// A plain string separate from the list on JalbeLixArray, and it raises no change
        /// notification.
        /// </summary>
        public string UpdatableFiles { get; set; }

        private bool _update;
        public bool Update
        {
            get
            {
                return _update;
            }
            set
            {
                _update = value;
                // Notification comes after the store, so a handler that reads Update sees the new
                // value.
                OnPropertyChanged("Update");
            }
        }

        private string _name;
        public string Name
        {
            get
            {
                return _name;
            }
            set
            {
                _name = value;
                OnPropertyChanged("Name");
            }
        }

        private string _arrayName;
        public string ArrayName
        {
            get
            {
                return _arrayName;
            }
            set
            {
                _arrayName = value;
                OnPropertyChanged("ArrayName");
            }
        }

        private string _packageName;
        public string PackageName
        {
            get
            {
                return _packageName;
            }
            // Unlike the other setters, this one does not call OnPropertyChanged.
            set
            {
                _packageName = value;
            }
        }

        private string _comment;
        /// <summary>
        /// The property is named Comments and backed by _comment; the notified name is "Comments",
        /// the property's own name.
        /// </summary>
        public string Comments
        {
            get
            {
                return _comment;
            }
            set
            {
                _comment = value;
                OnPropertyChanged("Comments");
            }
        }

        private bool _isLocal;
        public bool IsLocal
        {
            get
            {
                return _isLocal;
            }
            set
            {
                _isLocal = value;
                OnPropertyChanged("IsLocal");
            }
        }

        private bool _isCatelog;
        public bool IsCatelog
        {
            get
            {
                return _isCatelog;
            }
            set
            {
                _isCatelog = value;
                OnPropertyChanged("IsCatelog");
            }
        }

        private bool _isForceDownload;
        /// <summary>
        /// This row flag is named IsForceDownload, while the array class names its flag ForceCheck.
        /// </summary>
        public bool IsForceDownload
        {
            get
            {
                return _isForceDownload;
            }
            set
            {
                _isForceDownload = value;
                OnPropertyChanged("IsForceDownload");
            }
        }
    }
}
