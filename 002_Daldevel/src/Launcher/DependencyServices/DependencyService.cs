/*
 * Keeps one object per service type in a dictionary and builds new objects by constructor
 * injection from what is already stored. Register stores a value under a key type and returns it,
 * and Get looks a value up. CreateInstance resolves each constructor parameter through Get, so a
 * type can only be built once all its parameter types are registered. The constructor registers
 * the container itself, so any constructor taking IDependencyService can be satisfied.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Daldevel.Launcher.Extensions;

namespace Daldevel.Launcher.DependencyServices
{
    /// <summary>
    /// Provides a global access point for resolving services by their type.
    /// </summary>
    public class DependencyService : IDependencyService
    {
        /// <summary>
        /// Keys are service types rather than the runtime types of the values, so one instance can
        /// sit under several keys.
        /// </summary>
        private readonly Dictionary<Type, object> services = new Dictionary<Type, object>();

        /// <summary>
        /// Creates a new instance and registers itselft as a service.
        /// </summary>
        public DependencyService()
        {
            this.Register<IDependencyService>(this);
        }

        /// <inheritdoc />
        public T Get<T>()
            where T : class
        {
            return this.Get(typeof(T)) as T;
        }

        /// <inheritdoc />
        public object Get(Type type)
        {
            return this.services.GetValueOrDefault(type, null);
        }

        /// <inheritdoc />
        public object Register(Type type, object value)
        {
            this.services.AddOrSet(type, value);
            return value;
        }

        /// <inheritdoc />
        public T Register<T>(T value)
            where T : class
        {
            return this.Register(typeof(T), value) as T;
        }

        /// <inheritdoc />
        public TInstance Register<T, TInstance>() where T : class where TInstance : class, T, new()
        {
            // The new TInstance is keyed by T, so Get<TInstance> finds it only if it is also
            // registered under TInstance.
            return this.Register<T>(new TInstance()) as TInstance;
        }

        /// <inheritdoc />
        public TInstance Register<TInstance>()
            where TInstance : class, new()
        {
            // T is inferred as TInstance, so the object is keyed by its own concrete type.
            return this.Register(new TInstance());
        }

        /// <inheritdoc />
        public T CreateInstance<T>()
            where T : class
        {
            return this.CreateInstance(typeof(T)) as T;
        }

        /// <inheritdoc />
        public IEnumerable<object> GetAll()
        {
            // Distinct collapses an instance registered under several service types into one
            // entry.
            return this.services.Values.Distinct().ToArray();
        }

        /// <inheritdoc />
        public object CreateInstance(Type type)
        {
            // OrderBy is stable, so public constructors are tried first in reflection order, then
            // non-public ones.
            foreach (var constructor in type.GetConstructors(BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance).OrderBy(c => c.IsPublic ? 0 : 1))
            {
                // Any exception from lookup or from the constructor body is swallowed, and the
                // next constructor is tried.
                try
                {
                    var parameters = constructor.GetParameters().Select(p => this.Get(p.ParameterType)).ToArray();
                    // A constructor with any unregistered parameter type is skipped; a
                    // parameterless constructor always passes this check.
                    if (parameters.Any(p => p == null))
                    {
                        continue;
                    }

                    var result = constructor.Invoke(parameters);
                    if (result == null)
                    {
                        continue;
                    }

                    return result;
                }
                catch
                {
                }
            }

            // A null result means no constructor could be satisfied; the cascading registrar
            // treats that as "retry this type later".
            return null;
        }
    }
}
