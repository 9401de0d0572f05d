using DataAccess;
using Prism.Ioc;
using Prism.Unity;

namespace AGATHA_Viewer
{
    public partial class App
    {
        /// <summary>
        /// The application registers its types in the container that Bootstrapper resolves from,
        /// so the views and readers that call Bootstrapper.Resolve find them.
        /// </summary>
        protected override IContainerExtension CreateContainerExtension()
        {
            return new UnityContainerExtension(Bootstrapper.Container);
        }
    }
}
