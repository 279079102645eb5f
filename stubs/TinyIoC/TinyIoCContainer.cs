// Stand-in for the TinyIoC container (outside code, not served by the package registry).
// Holds only the members the ZenmeTix code calls: registration of types, named types and
// instances (singleton by default, AsMultiInstance for a new object per resolve) and resolution
// by type and name, building objects through their constructors.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace ZenmeTix.TinyIoC
{
    public sealed class TinyIoCContainer
    {
        public static TinyIoCContainer Current { get; } = new TinyIoCContainer();

        public sealed class RegisterOptions
        {
            private readonly Registration _registration;

            internal RegisterOptions(Registration registration)
            {
                _registration = registration;
            }

            public RegisterOptions AsMultiInstance()
            {
                // Real TinyIoC also refuses this, but it throws TinyIoCRegistrationException; this
                // stub throws InvalidOperationException.
                if (_registration.Instance != null)
                    throw new InvalidOperationException("An instance registration cannot be multi-instance.");
                _registration.IsMultiInstance = true;
                _registration.Singleton = null;
                return this;
            }
        }

        internal sealed class Registration
        {
            public Type ImplementationType;
            public object Instance;
            public object Singleton;
            public bool IsMultiInstance;
            public Func<TinyIoCContainer, object> Factory;
        }

        private readonly Dictionary<(Type, string), Registration> _registrations = new Dictionary<(Type, string), Registration>();
        private readonly object _lock = new object();

        public RegisterOptions Register<RegisterType, RegisterImplementation>()
            where RegisterType : class
            where RegisterImplementation : class, RegisterType
            => Register(typeof(RegisterType), typeof(RegisterImplementation), null);

        public RegisterOptions Register<RegisterType, RegisterImplementation>(string name)
            where RegisterType : class
            where RegisterImplementation : class, RegisterType
            => Register(typeof(RegisterType), typeof(RegisterImplementation), name);

        public RegisterOptions Register<RegisterType>(string name)
            where RegisterType : class
            => Register(typeof(RegisterType), typeof(RegisterType), name);

        public RegisterOptions Register<RegisterType>(RegisterType instance)
            where RegisterType : class
        {
            if (instance == null) throw new ArgumentNullException(nameof(instance));
            return add(typeof(RegisterType), null, new Registration { ImplementationType = instance.GetType(), Instance = instance });
        }

        /// <summary>
        /// The factory is called on every resolve (the second argument holds no named parameters).
        /// </summary>
        public RegisterOptions Register<RegisterType>(Func<TinyIoCContainer, IDictionary<string, object>, RegisterType> factory)
            where RegisterType : class
        {
            if (factory == null) throw new ArgumentNullException(nameof(factory));
            // Real TinyIoC passes the factory any named parameters given to Resolve; this stub has
            // no such Resolve overload and always passes an empty dictionary.
            return add(typeof(RegisterType), null, new Registration { ImplementationType = typeof(RegisterType), Factory = c => factory(c, new Dictionary<string, object>()) });
        }

        public RegisterOptions Register(Type registerType, string name = null)
            => Register(registerType, registerType, name);

        private RegisterOptions Register(Type registerType, Type registerImplementation, string name)
        {
            if (registerType == null) throw new ArgumentNullException(nameof(registerType));
            if (registerImplementation == null) throw new ArgumentNullException(nameof(registerImplementation));
            if (registerImplementation.IsAbstract || registerImplementation.IsInterface || !registerType.IsAssignableFrom(registerImplementation))
                throw new ArgumentException($"{registerImplementation.FullName} cannot be registered as {registerType.FullName}.");

            return add(registerType, name, new Registration { ImplementationType = registerImplementation });
        }

        private RegisterOptions add(Type type, string name, Registration registration)
        {
            lock (_lock)
            {
                _registrations[(type, name ?? string.Empty)] = registration;
            }
            return new RegisterOptions(registration);
        }

        public bool CanResolve(Type type, string name = null)
        {
            lock (_lock)
            {
                if (_registrations.ContainsKey((type, name ?? string.Empty))) return true;
            }
            return name == null && isConstructible(type);
        }

        public ResolveType Resolve<ResolveType>() where ResolveType : class
            => (ResolveType)Resolve(typeof(ResolveType), null);

        public ResolveType Resolve<ResolveType>(string name) where ResolveType : class
            => (ResolveType)Resolve(typeof(ResolveType), name);

        // Types being resolved on this thread: a constructor parameter of such a type is not
        // resolved again (it takes its default, or a shorter constructor is used), so types whose
        // constructors take each other (ProspectResult and Prospect) end instead of recursing.
        [ThreadStatic] private static HashSet<Type> _resolving;

        public object Resolve(Type resolveType, string name = null)
        {
            var resolving = _resolving ??= new HashSet<Type>();
            var added = resolving.Add(resolveType);
            try
            {
                return resolve(resolveType, name);
            }
            finally
            {
                if (added) resolving.Remove(resolveType);
            }
        }

        private object resolve(Type resolveType, string name)
        {
            if (resolveType == null) throw new ArgumentNullException(nameof(resolveType));

            Registration registration;
            lock (_lock)
            {
                _registrations.TryGetValue((resolveType, name ?? string.Empty), out registration);
            }

            if (registration == null)
            {
                // An unregistered concrete class is built directly; unknown names and
                // unregistered interfaces cannot be resolved.
                if (name == null && isConstructible(resolveType))
                    return construct(resolveType);
                // Real TinyIoC reports an unresolvable type with TinyIoCResolutionException; here
                // it is InvalidOperationException, so code that catches the TinyIoC type would not
                // catch this.
                throw new InvalidOperationException($"Unable to resolve type: {resolveType.FullName}" + (name == null ? "" : $" (name '{name}')"));
            }

            if (registration.Instance != null)
                return registration.Instance;

            if (registration.Factory != null)
                return registration.Factory(this);

            if (registration.IsMultiInstance)
                return construct(registration.ImplementationType);

            lock (_lock)
            {
                return registration.Singleton ?? (registration.Singleton = construct(registration.ImplementationType));
            }
        }

        private bool canResolveParameter(Type type)
            => !type.IsValueType && type != typeof(string) && !(_resolving?.Contains(type) ?? false) && CanResolve(type);

        private static bool isConstructible(Type type)
            => type.IsClass && !type.IsAbstract && !type.ContainsGenericParameters && type != typeof(string);

        /// <summary>
        /// Uses the public constructor with the most parameters that can all be resolved;
        /// parameters with defaults that cannot be resolved take their default.
        /// </summary>
        private object construct(Type type)
        {
            var constructors = type.GetConstructors(BindingFlags.Public | BindingFlags.Instance)
                .OrderByDescending(c => c.GetParameters().Length);

            foreach (var constructor in constructors)
            {
                var parameters = constructor.GetParameters();
                if (!parameters.All(p => p.HasDefaultValue || canResolveParameter(p.ParameterType)))
                    continue;

                var args = parameters
                    .Select(p => canResolveParameter(p.ParameterType)
                        ? Resolve(p.ParameterType)
                        : p.DefaultValue)
                    .ToArray();
                try
                {
                    return constructor.Invoke(args);
                }
                catch (TargetInvocationException ex)
                {
                    throw new InvalidOperationException($"Unable to resolve type: {type.FullName}", ex.InnerException);
                }
            }

            throw new InvalidOperationException($"Unable to resolve type: {type.FullName}");
        }
    }
}
