// Stand-in for Prism 7.2 (not served by the package registry): only the members this program calls.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using Prism.Mvvm;

namespace Prism.Ioc
{
    public interface IContainerRegistry
    {
        IContainerRegistry RegisterInstance(Type type, object instance);
        IContainerRegistry RegisterSingleton(Type from, Type to);
        IContainerRegistry Register(Type from, Type to);
        bool IsRegistered(Type type);
    }

    public interface IContainerProvider
    {
        object Resolve(Type type);
    }

    public interface IContainerExtension : IContainerRegistry, IContainerProvider
    {
    }

    public static class ContainerRegistryExtensions
    {
        public static IContainerRegistry RegisterInstance<T>(this IContainerRegistry registry, T instance)
            => registry.RegisterInstance(typeof(T), instance);

        public static IContainerRegistry RegisterSingleton<TFrom, TTo>(this IContainerRegistry registry) where TTo : TFrom
            => registry.RegisterSingleton(typeof(TFrom), typeof(TTo));

        /// <summary>Registers TView under <paramref name="name"/> (default: the type name) for region navigation and pairs it with TViewModel.</summary>
        public static void RegisterForNavigation<TView, TViewModel>(this IContainerRegistry registry, string name = null)
        {
            RegisterForNavigation<TView>(registry, name);
            ViewModelLocationProvider.Register(typeof(TView), typeof(TViewModel));
        }

        public static void RegisterForNavigation<TView>(this IContainerRegistry registry, string name = null)
            => ViewNames(registry).Register(name ?? typeof(TView).Name, typeof(TView));

        /// <summary>Same name map as navigation: a dialog is any view registered by name.</summary>
        public static void RegisterDialog<TView, TViewModel>(this IContainerRegistry registry, string name = null)
            => RegisterForNavigation<TView, TViewModel>(registry, name);

        /// <summary>
        /// Name registration works only with a registry that can also resolve a ViewRegistry, which
        /// PrismContainer registers in its constructor. Prism's RegisterForNavigation instead
        /// registers the view by name with any container registry.
        /// </summary>
        private static ViewRegistry ViewNames(IContainerRegistry registry)
        {
            if (registry is IContainerProvider provider && registry.IsRegistered(typeof(ViewRegistry)))
                return (ViewRegistry)provider.Resolve(typeof(ViewRegistry));
            throw new InvalidOperationException("The container registry does not hold a ViewRegistry; use PrismContainer.");
        }
    }

    public static class ContainerProviderExtensions
    {
        public static T Resolve<T>(this IContainerProvider provider) => (T)provider.Resolve(typeof(T));
    }

    /// <summary>Name → view type map filled by RegisterForNavigation/RegisterDialog, read by the region manager and the dialog service.</summary>
    public class ViewRegistry
    {
        private readonly Dictionary<string, Type> _views = new Dictionary<string, Type>();

        public void Register(string name, Type viewType)
        {
            lock (_views) _views[name] = viewType;
        }

        public Type Find(string name)
        {
            lock (_views) return name != null && _views.TryGetValue(name, out var type) ? type : null;
        }
    }

    public class ContainerResolutionException : InvalidOperationException
    {
        public ContainerResolutionException(string message, Exception inner = null) : base(message, inner) { }
    }

    /// <summary>
    /// Small constructor-injection container. Unregistered concrete classes are built as transients;
    /// an open generic pair (typeof(ILogger&lt;&gt;), typeof(Logger&lt;&gt;)) is closed on resolve.
    /// </summary>
    public class PrismContainer : IContainerExtension
    {
        private sealed class Registration
        {
            public Type Implementation;
            public bool Singleton;
            public bool HasInstance;
            public object Instance;
            public readonly object Gate = new object();
        }

        private readonly Dictionary<Type, Registration> _registrations = new Dictionary<Type, Registration>();
        [ThreadStatic] private static List<Type> _chain;

        public PrismContainer()
        {
            RegisterInstance(typeof(IContainerExtension), this);
            RegisterInstance(typeof(IContainerProvider), this);
            RegisterInstance(typeof(IContainerRegistry), this);
            RegisterInstance(typeof(PrismContainer), this);
            RegisterInstance(typeof(ViewRegistry), new ViewRegistry());
        }

        public IContainerRegistry RegisterInstance(Type type, object instance)
            => Add(type, new Registration { Implementation = instance?.GetType() ?? type, Singleton = true, HasInstance = true, Instance = instance });

        public IContainerRegistry RegisterSingleton(Type from, Type to) => Add(from, new Registration { Implementation = to, Singleton = true });

        public IContainerRegistry Register(Type from, Type to) => Add(from, new Registration { Implementation = to });

        public bool IsRegistered(Type type)
        {
            lock (_registrations)
                return _registrations.ContainsKey(type) || (type.IsGenericType && _registrations.ContainsKey(type.GetGenericTypeDefinition()));
        }

        private IContainerRegistry Add(Type from, Registration registration)
        {
            if (from == null) throw new ArgumentNullException(nameof(from));
            var to = registration.Implementation;
            if (from.IsGenericTypeDefinition != to.IsGenericTypeDefinition)
                throw new ArgumentException($"{to} and {from} must both be open generic types or both closed.");
            if (!from.IsGenericTypeDefinition && !registration.HasInstance && !from.IsAssignableFrom(to))
                throw new ArgumentException($"{to} does not implement {from}.");
            lock (_registrations) _registrations[from] = registration;
            return this;
        }

        public object Resolve(Type type)
        {
            var outermost = _chain == null;
            if (outermost) _chain = new List<Type>();
            try
            {
                return ResolveCore(type);
            }
            finally
            {
                if (outermost) _chain = null;
            }
        }

        private object ResolveCore(Type type)
        {
            if (_chain.Contains(type))
                throw new ContainerResolutionException($"Circular dependency while resolving {type}: {Chain(type)}.");
            _chain.Add(type);
            try
            {
                var registration = FindRegistration(type);
                if (registration == null)
                {
                    if (!IsConstructible(type))
                        throw new ContainerResolutionException($"Cannot resolve {type}: it is not registered and cannot be constructed. Resolution chain: {Chain(null)}.");
                    return Construct(type);
                }
                if (!registration.Singleton) return Construct(registration.Implementation);
                if (registration.HasInstance) return registration.Instance;
                lock (registration.Gate)
                {
                    if (!registration.HasInstance)
                    {
                        registration.Instance = Construct(registration.Implementation);
                        registration.HasInstance = true;
                    }
                    return registration.Instance;
                }
            }
            finally
            {
                _chain.RemoveAt(_chain.Count - 1);
            }
        }

        private Registration FindRegistration(Type type)
        {
            lock (_registrations)
            {
                if (_registrations.TryGetValue(type, out var registration)) return registration;
                if (!type.IsGenericType || !_registrations.TryGetValue(type.GetGenericTypeDefinition(), out var open)) return null;
                // Close the open generic pair for this type; a singleton is then one instance per closed type.
                var closed = new Registration { Implementation = open.Implementation.MakeGenericType(type.GetGenericArguments()), Singleton = open.Singleton };
                _registrations[type] = closed;
                return closed;
            }
        }

        private static bool IsConstructible(Type type)
            => type.IsClass && !type.IsAbstract && !type.IsGenericTypeDefinition && type != typeof(string)
               && !typeof(Delegate).IsAssignableFrom(type) && type.GetConstructors().Length > 0;

        private bool CanResolve(ParameterInfo parameter)
            => parameter.HasDefaultValue || IsRegistered(parameter.ParameterType) || IsConstructible(parameter.ParameterType);

        private object Construct(Type type)
        {
            var constructors = type.GetConstructors().OrderByDescending(c => c.GetParameters().Length).ToList();
            if (constructors.Count == 0)
                throw new ContainerResolutionException($"Cannot resolve {type}: it has no public constructor. Resolution chain: {Chain(null)}.");
            var constructor = constructors.FirstOrDefault(c => c.GetParameters().All(CanResolve)) ?? constructors[0];
            var arguments = constructor.GetParameters()
                .Select(p => p.HasDefaultValue && !IsRegistered(p.ParameterType) ? p.DefaultValue : ResolveCore(p.ParameterType))
                .ToArray();
            try
            {
                return constructor.Invoke(arguments);
            }
            catch (TargetInvocationException e) when (e.InnerException is ContainerResolutionException)
            {
                ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                throw;
            }
            catch (TargetInvocationException e)
            {
                throw new ContainerResolutionException(
                    $"The constructor of {type} threw {e.InnerException?.GetType().Name}: {e.InnerException?.Message} Resolution chain: {Chain(null)}.",
                    e.InnerException);
            }
        }

        private static string Chain(Type extra)
        {
            var names = _chain.Select(Pretty).ToList();
            if (extra != null) names.Add(Pretty(extra));
            return string.Join(" -> ", names);
        }

        private static string Pretty(Type type) => !type.IsGenericType ? type.Name
            : type.Name.Substring(0, type.Name.IndexOf('`')) + "<" + string.Join(", ", type.GetGenericArguments().Select(Pretty)) + ">";
    }
}
