// Stands in for Prism.Ioc.IContainerExtension of the Prism library (not served): a container
// that both registers and resolves; FinalizeExtension runs once the registrations are made.
namespace Prism.Ioc
{
    public interface IContainerExtension : IContainerRegistry, IContainerProvider
    {
        void FinalizeExtension();
    }
}
