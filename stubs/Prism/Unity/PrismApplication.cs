// Stands in for Prism.Unity.PrismApplication (with PrismApplicationBase) of the Prism library
// (not served): a WPF application whose start makes the container, lets the application register
// its types, then makes, initializes and shows the shell window.
using System.Windows;
using Prism.Ioc;

namespace Prism.Unity
{
    public abstract class PrismApplication : Application
    {
        private IContainerExtension _containerExtension;

        /// <summary>
        /// The container that RegisterTypes filled; set during OnStartup.
        /// </summary>
        public IContainerProvider Container => _containerExtension;

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            Initialize();
            OnInitialized();
        }

        protected virtual void Initialize()
        {
            _containerExtension = CreateContainerExtension();
            RegisterTypes(_containerExtension);
            _containerExtension.FinalizeExtension();

            var shell = CreateShell();
            if (shell != null)
            {
                InitializeShell(shell);
            }
        }

        /// <summary>
        /// A new Unity container unless overridden.
        /// </summary>
        protected virtual IContainerExtension CreateContainerExtension()
        {
            return new UnityContainerExtension();
        }

        protected abstract void RegisterTypes(IContainerRegistry containerRegistry);

        protected abstract Window CreateShell();

        protected virtual void InitializeShell(Window shell)
        {
            MainWindow = shell;
        }

        /// <summary>
        /// Shows the main window, if the start set one.
        /// </summary>
        protected virtual void OnInitialized()
        {
            MainWindow?.Show();
        }
    }
}
