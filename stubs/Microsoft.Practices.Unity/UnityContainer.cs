// Stand-in for the Unity 2 container (Microsoft.Practices.Unity, not served): a small container with
// the members the Toolbox calls. Registrations map a type to an instance or to a type to build;
// as in Unity 2, a lifetime given with a mapping is kept on the mapped-to type too, so both names
// give one object. Anything else concrete is built with its greediest public constructor, and every settable
// property marked [Dependency] is then resolved and set.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Microsoft.Practices.Unity
{
    public interface IUnityContainer : IDisposable
    {
        IUnityContainer RegisterType(Type from, Type to, LifetimeManager lifetimeManager);
        IUnityContainer RegisterInstance(Type type, object instance);
        bool IsRegistered(Type type);
        object Resolve(Type type);
    }

    /// <summary>Marks a property that the container sets when it builds the object.</summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Parameter)]
    public sealed class DependencyAttribute : Attribute
    {
    }

    /// <summary>Keeps the object a registration hands out; without one, each resolve builds anew.</summary>
    public abstract class LifetimeManager
    {
        public abstract object GetValue();
        public abstract void SetValue(object newValue);
    }

    /// <summary>One instance per container, disposed with it.</summary>
    public class ContainerControlledLifetimeManager : LifetimeManager, IDisposable
    {
        private object m_value;

        public override object GetValue() { return m_value; }

        public override void SetValue(object newValue) { m_value = newValue; }

        public void Dispose()
        {
            var disposable = m_value as IDisposable;
            m_value = null;
            if (disposable != null) disposable.Dispose();
        }
    }

    public class UnityContainer : IUnityContainer
    {
        private sealed class Registration
        {
            public Type MappedTo;
            public LifetimeManager Lifetime;
        }

        private readonly Dictionary<Type, Registration> m_registrations = new Dictionary<Type, Registration>();
        private readonly object m_lock = new object();

        public UnityContainer()
        {
            // The container hands out itself, so classes can take IUnityContainer in their constructor.
            var self = new ExternallyControlledLifetime();
            self.SetValue(this);
            m_registrations[typeof(IUnityContainer)] = new Registration { MappedTo = typeof(UnityContainer), Lifetime = self };
        }

        public IUnityContainer RegisterType(Type from, Type to, LifetimeManager lifetimeManager)
        {
            if (from == null) throw new ArgumentNullException("from");
            if (to == null) throw new ArgumentNullException("to");
            if (!from.IsAssignableFrom(to)) throw new ArgumentException(to + " is not a " + from, "to");
            lock (m_lock)
            {
                m_registrations[from] = new Registration { MappedTo = to, Lifetime = lifetimeManager };
                if (from != to && lifetimeManager != null) m_registrations[to] = new Registration { MappedTo = to, Lifetime = lifetimeManager };
            }
            return this;
        }

        public IUnityContainer RegisterInstance(Type type, object instance)
        {
            if (type == null) throw new ArgumentNullException("type");
            // A null instance is accepted here, and a resolve then builds the registered type as
            // if nothing were stored. Unity 2 throws ArgumentNullException for a null instance.
            var lifetime = new ContainerControlledLifetimeManager();
            lifetime.SetValue(instance);
            lock (m_lock)
            {
                m_registrations[type] = new Registration { MappedTo = instance != null ? instance.GetType() : type, Lifetime = lifetime };
            }
            return this;
        }

        public bool IsRegistered(Type type)
        {
            lock (m_lock)
            {
                return m_registrations.ContainsKey(type);
            }
        }

        public object Resolve(Type type)
        {
            if (type == null) throw new ArgumentNullException("type");
            lock (m_lock)
            {
                return Resolve(type, new Stack<Type>());
            }
        }

        private object Resolve(Type type, Stack<Type> building)
        {
            Registration registration;
            if (m_registrations.TryGetValue(type, out registration))
            {
                if (registration.Lifetime == null)
                {
                    return Build(registration.MappedTo, building);
                }
                object value = registration.Lifetime.GetValue();
                if (value == null)
                {
                    value = Build(registration.MappedTo, building);
                    registration.Lifetime.SetValue(value);
                }
                return value;
            }
            return Build(type, building);
        }

        private object Build(Type type, Stack<Type> building)
        {
            if (type.IsInterface || type.IsAbstract || type.ContainsGenericParameters || type.IsPrimitive || type == typeof(string))
            {
                // Failures in this stub throw InvalidOperationException, where Unity throws
                // ResolutionFailedException.
                throw new InvalidOperationException(string.Format("Resolution of the dependency failed: {0} cannot be constructed and is not registered.", type));
            }
            if (building.Contains(type))
            {
                throw new InvalidOperationException(string.Format("Resolution of the dependency failed: {0} depends on itself.", type));
            }
            building.Push(type);
            try
            {
                // A tie in parameter count goes to whichever constructor comes first, and no
                // InjectionConstructor attribute is looked for. Unity prefers a constructor marked
                // InjectionConstructor and throws when several constructors share the greatest
                // length.
                ConstructorInfo constructor = type.GetConstructors()
                    .OrderByDescending(c => c.GetParameters().Length)
                    .FirstOrDefault();
                if (constructor == null)
                {
                    throw new InvalidOperationException(string.Format("Resolution of the dependency failed: {0} has no public constructor.", type));
                }
                object[] arguments = constructor.GetParameters().Select(p => Resolve(p.ParameterType, building)).ToArray();
                object instance = constructor.Invoke(arguments);

                foreach (PropertyInfo property in type.GetProperties(BindingFlags.Public | BindingFlags.Instance))
                {
                    if (property.CanWrite && property.GetSetMethod() != null && Attribute.IsDefined(property, typeof(DependencyAttribute), true))
                    {
                        property.SetValue(instance, Resolve(property.PropertyType, building), null);
                    }
                }
                return instance;
            }
            finally
            {
                building.Pop();
            }
        }

        public void Dispose()
        {
            List<Registration> registrations;
            lock (m_lock)
            {
                registrations = m_registrations.Values.ToList();
                m_registrations.Clear();
            }
            foreach (var disposable in registrations.Select(r => r.Lifetime).Distinct().OfType<IDisposable>())
            {
                disposable.Dispose();
            }
        }

        /// <summary>Holds the container itself, which is not disposed through its own registration.</summary>
        private sealed class ExternallyControlledLifetime : LifetimeManager
        {
            private object m_value;
            public override object GetValue() { return m_value; }
            public override void SetValue(object newValue) { m_value = newValue; }
        }
    }

    public static class UnityContainerExtensions
    {
        public static IUnityContainer RegisterInstance<TInterface>(this IUnityContainer container, TInterface instance)
        {
            return container.RegisterInstance(typeof(TInterface), instance);
        }

        public static IUnityContainer RegisterType<T>(this IUnityContainer container, LifetimeManager lifetimeManager)
        {
            return container.RegisterType(typeof(T), typeof(T), lifetimeManager);
        }

        public static IUnityContainer RegisterType<TFrom, TTo>(this IUnityContainer container, LifetimeManager lifetimeManager) where TTo : TFrom
        {
            return container.RegisterType(typeof(TFrom), typeof(TTo), lifetimeManager);
        }

        public static bool IsRegistered<T>(this IUnityContainer container)
        {
            return container.IsRegistered(typeof(T));
        }

        public static T Resolve<T>(this IUnityContainer container)
        {
            return (T)container.Resolve(typeof(T));
        }
    }
}
