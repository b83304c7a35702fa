// Stands in for Prism's IoC contracts (Prism.Ioc): the registry and provider the app and its
// platform set-up use, with Prism's generic extension methods and RegisterForNavigation.
using System;
using Prism.Mvvm;
using Prism.Navigation;

namespace Prism.Ioc
{
    public interface IContainerProvider
    {
        object Resolve(Type type);
        object Resolve(Type type, string name);
        /// <summary>Resolves with the given instances taking the place of their types.</summary>
        object Resolve(Type type, params (Type Type, object Instance)[] parameters);
    }

    public interface IContainerRegistry
    {
        IContainerRegistry RegisterInstance(Type type, object instance);
        IContainerRegistry RegisterInstance(Type type, object instance, string name);
        IContainerRegistry RegisterSingleton(Type from, Type to);
        IContainerRegistry RegisterSingleton(Type from, Type to, string name);
        IContainerRegistry RegisterSingleton(Type type, Func<object> factoryMethod);
        IContainerRegistry Register(Type from, Type to);
        IContainerRegistry Register(Type from, Type to, string name);
        IContainerRegistry Register(Type type, Func<object> factoryMethod);
        bool IsRegistered(Type type);
        bool IsRegistered(Type type, string name);
    }

    public interface IContainerExtension : IContainerProvider, IContainerRegistry
    {
        void FinalizeExtension();
    }

    public static class ContainerProviderExtensions
    {
        public static T Resolve<T>(this IContainerProvider provider) => (T)provider.Resolve(typeof(T));
        public static T Resolve<T>(this IContainerProvider provider, string name) => (T)provider.Resolve(typeof(T), name);
        public static T Resolve<T>(this IContainerProvider provider, params (Type Type, object Instance)[] parameters) =>
            (T)provider.Resolve(typeof(T), parameters);
    }

    public static class ContainerRegistryExtensions
    {
        public static IContainerRegistry Register<T>(this IContainerRegistry r) => r.Register(typeof(T), typeof(T));
        public static IContainerRegistry Register<TFrom, TTo>(this IContainerRegistry r) where TTo : TFrom => r.Register(typeof(TFrom), typeof(TTo));
        public static IContainerRegistry Register<TFrom, TTo>(this IContainerRegistry r, string name) where TTo : TFrom => r.Register(typeof(TFrom), typeof(TTo), name);
        public static IContainerRegistry RegisterSingleton<T>(this IContainerRegistry r) => r.RegisterSingleton(typeof(T), typeof(T));
        public static IContainerRegistry RegisterSingleton<TFrom, TTo>(this IContainerRegistry r) where TTo : TFrom => r.RegisterSingleton(typeof(TFrom), typeof(TTo));
        public static IContainerRegistry RegisterInstance<T>(this IContainerRegistry r, T instance) => r.RegisterInstance(typeof(T), instance);
        public static IContainerRegistry RegisterInstance<T>(this IContainerRegistry r, T instance, string name) => r.RegisterInstance(typeof(T), instance, name);
        public static bool IsRegistered<T>(this IContainerRegistry r) => r.IsRegistered(typeof(T));

        /// <summary>Registers a page for navigation under <paramref name="name"/> (default: the
        /// page's type name); its view model is then found by naming convention.</summary>
        public static void RegisterForNavigation<TView>(this IContainerRegistry r, string name = null) =>
            r.RegisterForNavigation(typeof(TView), name);

        /// <summary>Registers a page for navigation and binds it to <typeparamref name="TViewModel"/>.</summary>
        public static void RegisterForNavigation<TView, TViewModel>(this IContainerRegistry r, string name = null) where TViewModel : class
        {
            r.RegisterForNavigation(typeof(TView), name);
            ViewModelLocationProvider.Register(typeof(TView).ToString(), typeof(TViewModel));
        }

        public static void RegisterForNavigation(this IContainerRegistry r, Type viewType, string name)
        {
            name = string.IsNullOrEmpty(name) ? viewType.Name : name;
            r.Register(typeof(object), viewType, name);
            PageNavigationRegistry.Register(name, viewType);
        }
    }
}

namespace Prism.Modularity
{
    public interface IModule
    {
        void RegisterTypes(Ioc.IContainerRegistry containerRegistry);
        void OnInitialized(Ioc.IContainerProvider containerProvider);
    }
}
