// Stands in for Prism.Ioc.IContainerRegistry of the Prism library (not served):
// the registration side of the application's container, handed to PrismApplication.RegisterTypes.
using System;

namespace Prism.Ioc
{
    public interface IContainerRegistry
    {
        /// <summary>
        /// One instance of <paramref name="to"/> is made on first use and given to every later
        /// resolve of <paramref name="from"/>.
        /// </summary>
        IContainerRegistry RegisterSingleton(Type from, Type to);

        /// <summary>
        /// Every resolve of <paramref name="from"/> makes a new <paramref name="to"/>.
        /// </summary>
        IContainerRegistry Register(Type from, Type to);

        bool IsRegistered(Type type);
    }
}
