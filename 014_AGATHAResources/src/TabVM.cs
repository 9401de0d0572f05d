using System.Windows;

namespace AGATHA_Resources
{
    /// <summary>
    /// A view model shown as a tab. The view is made by CreateView on first use of View and kept
    /// until the tab is disposed.
    /// </summary>
    public abstract class TabVM : DisposableVM, ITabVM
    {
        private string _tabName;
        private bool _isActive;
        private int _tabIndex;
        private bool _canBeRemoved;
        private FrameworkElement _view;

        protected TabVM(string tabName)
        {
            _tabName = tabName;
        }

        public string TabName
        {
            get { return _tabName; }
            set { SetField(ref _tabName, value); }
        }

        /// <summary>
        /// True while the tab is the selected one.
        /// </summary>
        public bool IsActive
        {
            get { return _isActive; }
            set { SetField(ref _isActive, value); }
        }

        public int TabIndex
        {
            get { return _tabIndex; }
            set { SetField(ref _tabIndex, value); }
        }

        /// <summary>
        /// Whether the user may close the tab.
        /// </summary>
        public bool CanBeRemoved
        {
            get { return _canBeRemoved; }
            set { SetField(ref _canBeRemoved, value); }
        }

        /// <summary>
        /// The content of the tab, made by CreateView the first time it is read.
        /// </summary>
        public FrameworkElement View
        {
            get { return _view ?? (_view = CreateView()); }
        }

        protected abstract FrameworkElement CreateView();

        /// <summary>
        /// Returns false with a message for the user when the tab must stay open.
        /// </summary>
        public virtual bool CanClose(out string message)
        {
            message = null;
            return true;
        }

        protected override void OnDispose()
        {
            _view = null;
            base.OnDispose();
        }
    }
}
