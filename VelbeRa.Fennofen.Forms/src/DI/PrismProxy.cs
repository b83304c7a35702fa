/*
 * Adapts the IContainer abstraction to Prism by passing each resolve call to the container of the
 * Prism application that is current at call time.
 */
using VelbeRa.Fennofen.Core.DI;
using Prism.Ioc;
using Prism.Navigation;

namespace VelbeRa.Fennofen.Forms.DI
{
    public class PrismProxy : IContainer
    {
        public T Resolve<T>()
        {
            return Prism.PrismApplicationBase.Current.Container.Resolve<T>();
        }

        public object Resolve(System.Type type)
        {
            return Prism.PrismApplicationBase.Current.Container.Resolve(type);
        }
    }
}
