// Stands in for Prism.DryIoc's container extension (and the DryIoc container under it): a
// reflection container for singletons, transients, instances and named registrations that
// follows the DryIoc rules it is given.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using DryIoc;
using Prism.Ioc;

namespace Prism.DryIoc
{
    public class DryIocContainerExtension : IContainerExtension, IDisposable
    {
        public static readonly Rules DefaultRules = Rules.Default
            .WithAutoConcreteTypeResolution()
            .With(Made.Of(FactoryMethod.ConstructorWithResolvableArguments))
            .WithDefaultIfAlreadyRegistered(IfAlreadyRegistered.Replace)
            .WithTrackingDisposableTransients();

        private sealed class Registration
        {
            public Type Implementation;
            public Func<object> Factory;
            public bool Singleton;
            public object Instance;
            public bool Created;
        }

        private readonly Dictionary<(Type, string), Registration> _registrations = new Dictionary<(Type, string), Registration>();
        private readonly List<IDisposable> _disposables = new List<IDisposable>();

        public Rules Rules { get; }

        public DryIocContainerExtension(Rules rules)
        {
            Rules = rules ?? DefaultRules;
            foreach (var type in new[] { typeof(IContainerExtension), typeof(IContainerProvider), typeof(IContainerRegistry) })
                RegisterInstance(type, this);
        }

        public void FinalizeExtension()
        {
        }

        public IContainerRegistry RegisterInstance(Type type, object instance) => RegisterInstance(type, instance, null);

        public IContainerRegistry RegisterInstance(Type type, object instance, string name) =>
            Add(type, name, new Registration { Singleton = true, Instance = instance, Created = true });

        public IContainerRegistry RegisterSingleton(Type from, Type to) => RegisterSingleton(from, to, null);

        public IContainerRegistry RegisterSingleton(Type from, Type to, string name) =>
            Add(from, name, new Registration { Implementation = to, Singleton = true });

        public IContainerRegistry RegisterSingleton(Type type, Func<object> factoryMethod) =>
            Add(type, null, new Registration { Factory = factoryMethod, Singleton = true });

        public IContainerRegistry Register(Type from, Type to) => Register(from, to, null);

        public IContainerRegistry Register(Type from, Type to, string name) => Add(from, name, new Registration { Implementation = to });

        public IContainerRegistry Register(Type type, Func<object> factoryMethod) => Add(type, null, new Registration { Factory = factoryMethod });

        public bool IsRegistered(Type type) => IsRegistered(type, null);

        public bool IsRegistered(Type type, string name)
        {
            lock (_registrations) return _registrations.ContainsKey((type, name));
        }

        private IContainerRegistry Add(Type type, string name, Registration registration)
        {
            lock (_registrations)
            {
                if (_registrations.ContainsKey((type, name)))
                {
                    switch (Rules.DefaultIfAlreadyRegistered)
                    {
                        case IfAlreadyRegistered.Keep: return this;
                        case IfAlreadyRegistered.Throw: throw new InvalidOperationException($"{type} is already registered.");
                    }
                }
                // The other rules let the latest registration win, as Prism resolves the last one.
                _registrations[(type, name)] = registration;
            }
            return this;
        }

        public object Resolve(Type type) => Resolve(type, (string)null);

        public object Resolve(Type type, string name) => Resolve(type, name, Array.Empty<(Type, object)>());

        public object Resolve(Type type, params (Type Type, object Instance)[] parameters) => Resolve(type, null, parameters);

        private object Resolve(Type type, string name, (Type Type, object Instance)[] overrides)
        {
            foreach (var o in overrides)
                if (type.IsAssignableFrom(o.Type)) return o.Instance;
            Registration registration;
            lock (_registrations) _registrations.TryGetValue((type, name), out registration);
            if (registration == null)
            {
                if (name != null || !IsAutoConcrete(type))
                    throw new InvalidOperationException($"Unable to resolve {type}{(name == null ? "" : $" named '{name}'")}: it is not registered.");
                return Create(type, overrides);
            }
            if (!registration.Singleton) return Build(registration, overrides);
            lock (registration)
            {
                if (!registration.Created)
                {
                    registration.Instance = Build(registration, Array.Empty<(Type, object)>());
                    registration.Created = true;
                }
                return registration.Instance;
            }
        }

        private object Build(Registration registration, (Type Type, object Instance)[] overrides)
        {
            var instance = registration.Factory != null ? registration.Factory() : Create(registration.Implementation, overrides);
            if (!registration.Singleton && Rules.TrackingDisposableTransients && instance is IDisposable disposable)
                lock (_disposables) _disposables.Add(disposable);
            return instance;
        }

        private bool IsAutoConcrete(Type type) =>
            Rules.AutoConcreteTypeResolution && IsConcrete(type);

        private static bool IsConcrete(Type type) =>
            type.IsClass && !type.IsAbstract && !type.ContainsGenericParameters && type != typeof(string) &&
            !typeof(Delegate).IsAssignableFrom(type) && !type.IsArray &&
            !IsFrameworkType(type);

        /// <summary>Framework types are never made up: a NavigationPage must not get a new Page as its root.</summary>
        private static bool IsFrameworkType(Type type) =>
            (type.Namespace ?? "").StartsWith("System") || (type.Namespace ?? "").StartsWith("Xamarin.");

        private bool CanResolve(Type type, (Type Type, object Instance)[] overrides, HashSet<Type> visiting)
        {
            if (overrides.Any(o => type.IsAssignableFrom(o.Type)) || IsRegistered(type)) return true;
            if (!IsAutoConcrete(type) || !visiting.Add(type)) return false;
            try { return SelectConstructor(type, overrides, visiting) != null; }
            finally { visiting.Remove(type); }
        }

        /// <summary>The public constructor with the most parameters; under
        /// ConstructorWithResolvableArguments, the largest whose parameters all resolve or are optional.</summary>
        private ConstructorInfo SelectConstructor(Type type, (Type Type, object Instance)[] overrides, HashSet<Type> visiting)
        {
            var constructors = type.GetConstructors().OrderByDescending(c => c.GetParameters().Length);
            // Without ConstructorWithResolvableArguments, this stub takes the public constructor
            // with the most parameters, whereas DryIoc's default rule throws when a type has more
            // than one public constructor.
            if (!Rules.FactoryMethod.ResolvableArgumentsOnly) return constructors.FirstOrDefault();
            return constructors.FirstOrDefault(c => c.GetParameters()
                .All(p => p.HasDefaultValue || CanResolve(p.ParameterType, overrides, visiting)));
        }

        private object Create(Type type, (Type Type, object Instance)[] overrides)
        {
            var constructor = SelectConstructor(type, overrides, new HashSet<Type> { type })
                              ?? throw new InvalidOperationException($"Unable to resolve {type}: no constructor with resolvable arguments.");
            var arguments = constructor.GetParameters()
                .Select(p => p.HasDefaultValue && !CanResolve(p.ParameterType, overrides, new HashSet<Type>())
                    ? p.DefaultValue
                    : Resolve(p.ParameterType, null, overrides))
                .ToArray();
            try
            {
                return constructor.Invoke(arguments);
            }
            catch (TargetInvocationException e) when (e.InnerException != null)
            {
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                throw;
            }
        }

        /// <summary>Disposes the singletons created here and the tracked disposable transients.</summary>
        public void Dispose()
        {
            List<IDisposable> disposables;
            lock (_registrations)
                disposables = _registrations.Values.Where(r => r.Singleton && r.Created && r.Factory == null && r.Implementation != null)
                    .Select(r => r.Instance).OfType<IDisposable>().ToList();
            lock (_disposables) disposables.AddRange(_disposables);
            foreach (var disposable in disposables.Distinct()) disposable.Dispose();
        }
    }
}
