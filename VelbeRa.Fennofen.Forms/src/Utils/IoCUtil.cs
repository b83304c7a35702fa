/*
 * Resolves objects by type through a replaceable function; when none has been set, or null is
 * assigned, it falls back to the current Prism application's container.
 */
using System;
using Prism;
using VelbeRa.Fennofen.Core.DI;

namespace VelbeRa.Fennofen.Forms.Utils
{
    public static class IoCUtil
    {
        internal static Func<Type, object> ResolutionFunc
        {
            get => _resolutionFunc ?? DefaultResolutionFunc;
            set => _resolutionFunc = value;
        }

        private static Func<Type, object> _resolutionFunc;

        public static T Resolve<T>()
        {
            // The cast throws when the resolved object is not a T.
            return (T) ResolutionFunc(typeof(T));
        }

        private static object DefaultResolutionFunc(Type type)
        {
            return PrismApplicationBase.Current.Container.Resolve(type);
        }
    }
}
