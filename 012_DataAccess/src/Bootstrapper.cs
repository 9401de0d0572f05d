using Unity;
using Unity.Resolution;

namespace DataAccess
{
    /// <summary>
    /// Gives code outside the views access to the one container that the program registers its
    /// services and readers in at start-up.
    /// </summary>
    public static class Bootstrapper
    {
        private static IUnityContainer _container;

        /// <summary>
        /// The program's start sets this to its own container; until then a new empty container
        /// is used.
        /// </summary>
        public static IUnityContainer Container
        {
            get { return _container ?? (_container = new UnityContainer()); }
            set { _container = value; }
        }

        /// <summary>
        /// The overrides (e.g. ParameterOverride) give constructor arguments that the container
        /// does not hold.
        /// </summary>
        public static T Resolve<T>(params ResolverOverride[] overrides)
        {
            return Container.Resolve<T>(overrides);
        }
    }
}
