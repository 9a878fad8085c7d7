// Stand-in for DryIoc (not served): a small working container with only the members
// AutomationContainer and ConfigUtils call. Constructor injection, keyed registrations,
// singletons, one instance per scope for InCurrentScope, transient otherwise,
// scoped instances, and disposal of what a scope owns.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace DryIoc
{
    internal interface IReuse { }

    internal static class Reuse
    {
        private sealed class Kind : IReuse { }

        public static readonly IReuse Singleton = new Kind();
        public static readonly IReuse InCurrentScope = new Kind();
    }

    internal sealed class Made
    {
    }

    internal static class FactoryMethod
    {
        /// <summary>Uses the public constructor with the most parameters that can all be resolved</summary>
        public static readonly Made ConstructorWithResolvableArguments = new Made();
    }

    internal interface IRegistrator
    {
        void Register(Type serviceType, Type implementationType, IReuse reuse = null, Made made = null, object serviceKey = null);

        void Register(Type serviceAndImplementationType, IReuse reuse = null, Made made = null, object serviceKey = null);
    }

    internal interface IResolverContext : IDisposable
    {
        void UseInstance<T>(T instance, bool preventDisposal = false);

        T Resolve<T>(object serviceKey = null);

        object Resolve(Type serviceType, object serviceKey = null);
    }

    internal sealed class ContainerException : InvalidOperationException
    {
        public ContainerException(string message) : base(message) { }
    }

    internal sealed class Container : IResolverContext, IRegistrator
    {
        private readonly Container m_root;
        private readonly Container m_parent;
        private readonly Dictionary<(Type, object), (Type Implementation, IReuse Reuse)> m_registrations;
        private readonly Dictionary<(Type, object), object> m_instances = new Dictionary<(Type, object), object>();
        private readonly Dictionary<(Type, object), object> m_reused = new Dictionary<(Type, object), object>();
        private readonly List<object> m_owned = new List<object>();
        private bool m_disposed;

        public Container()
        {
            m_root = this;
            m_registrations = new Dictionary<(Type, object), (Type, IReuse)>();
        }

        private Container(Container parent)
        {
            m_parent = parent;
            m_root = parent.m_root;
            m_registrations = m_root.m_registrations;
        }

        public IResolverContext OpenScope(string name)
        {
            return new Container(this);
        }

        public void UseInstance<T>(T instance, bool preventDisposal = false)
        {
            m_instances[(typeof(T), null)] = instance;
            if (!preventDisposal)
            {
                m_owned.Add(instance);
            }
        }

        public void Register(Type serviceType, Type implementationType, IReuse reuse = null, Made made = null, object serviceKey = null)
        {
            lock (m_registrations)
            {
                // A second registration of the same type and key silently replaces the first in
                // this stub. DryIoc by default keeps both and fails when that type is resolved, or
                // fails at once for a keyed duplicate.
                m_registrations[(serviceType, serviceKey)] = (implementationType, reuse);
            }
        }

        public void Register(Type serviceAndImplementationType, IReuse reuse = null, Made made = null, object serviceKey = null)
        {
            Register(serviceAndImplementationType, serviceAndImplementationType, reuse, made, serviceKey);
        }

        public T Resolve<T>(object serviceKey = null)
        {
            return (T)Resolve(typeof(T), serviceKey);
        }

        public object Resolve(Type serviceType, object serviceKey = null)
        {
            if (TryResolve(serviceType, serviceKey, out object service))
            {
                return service;
            }
            throw new ContainerException($"Unable to resolve {serviceType.FullName}{(serviceKey == null ? string.Empty : $" with key '{serviceKey}'")}: it is not registered");
        }

        private bool TryResolve(Type serviceType, object key, out object service)
        {
            for (var scope = this; scope != null; scope = scope.m_parent)
            {
                lock (scope.m_instances)
                {
                    if (scope.m_instances.TryGetValue((serviceType, key), out service))
                    {
                        return true;
                    }
                }
            }

            (Type Implementation, IReuse Reuse) registration;
            lock (m_registrations)
            {
                if (!m_registrations.TryGetValue((serviceType, key), out registration))
                {
                    service = null;
                    return false;
                }
            }

            if (registration.Reuse == null)
            {
                service = Create(registration.Implementation);
                return true;
            }

            // singletons live in the root container, scoped services in the container resolving them
            var owner = registration.Reuse == Reuse.Singleton ? m_root : this;
            // A service registered InCurrentScope but resolved from the root container is kept in
            // the root like a singleton in this stub. DryIoc throws there because no scope is
            // open.
            lock (owner.m_reused)
            {
                if (!owner.m_reused.TryGetValue((serviceType, key), out service))
                {
                    service = Create(registration.Implementation);
                    owner.m_reused[(serviceType, key)] = service;
                    owner.m_owned.Add(service);
                }
            }
            return true;
        }

        private object Create(Type implementation)
        {
            // The greediest constructor whose arguments all resolve is chosen whatever Made was
            // passed. DryIoc, with no Made, throws for a type with more than one public
            // constructor.
            foreach (var ctor in implementation.GetConstructors().OrderByDescending(c => c.GetParameters().Length))
            {
                var parameters = ctor.GetParameters();
                var arguments = new object[parameters.Length];
                var resolved = true;
                for (int i = 0; i < parameters.Length && resolved; i++)
                {
                    resolved = TryResolve(parameters[i].ParameterType, null, out arguments[i]);
                }
                if (resolved)
                {
                    try
                    {
                        return ctor.Invoke(arguments);
                    }
                    catch (TargetInvocationException ex)
                    {
                        throw new ContainerException($"Unable to create {implementation.FullName}: {ex.InnerException?.Message}");
                    }
                }
            }
            throw new ContainerException($"Unable to create {implementation.FullName}: no constructor with resolvable arguments");
        }

        public void Dispose()
        {
            if (m_disposed)
            {
                return;
            }
            m_disposed = true;
            foreach (var owned in m_owned.Distinct().OfType<IDisposable>().Reverse())
            {
                owned.Dispose();
            }
            m_owned.Clear();
        }
    }
}
