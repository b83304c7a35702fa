// Stands in for Prism.DryIoc.Forms' PrismApplication: the Prism application whose container is
// built from the DryIoc rules CreateContainerRules returns.
using DryIoc;
using Prism.Ioc;

namespace Prism.DryIoc
{
    public abstract class PrismApplication : PrismApplicationBase
    {
        protected PrismApplication() : this(null)
        {
        }

        protected PrismApplication(IPlatformInitializer platformInitializer) : base(platformInitializer)
        {
        }

        /// <summary>Prism's default: unregistered concrete types resolve, the constructor with
        /// resolvable arguments is used, a later registration replaces an earlier one.</summary>
        protected virtual Rules CreateContainerRules() => DryIocContainerExtension.DefaultRules;

        protected override IContainerExtension CreateContainerExtension() => new DryIocContainerExtension(CreateContainerRules());
    }
}
