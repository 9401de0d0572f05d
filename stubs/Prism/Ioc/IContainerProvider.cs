// Stands in for Prism.Ioc.IContainerProvider and IContainerProviderExtensions of the Prism
// library (not served): the resolving side of the application's container.
using System;

namespace Prism.Ioc
{
    public interface IContainerProvider
    {
        object Resolve(Type type);
    }

    public static class IContainerProviderExtensions
    {
        public static T Resolve<T>(this IContainerProvider provider)
        {
            return (T)provider.Resolve(typeof(T));
        }
    }
}
