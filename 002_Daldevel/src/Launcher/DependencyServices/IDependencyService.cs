using System;
using System.Collections.Generic;

namespace Daldevel.Launcher.DependencyServices
{
    /// <summary>
    /// Holds one instance per service type and builds new instances from the registered ones.
    /// </summary>
    public interface IDependencyService
    {
        /// <summary>
        /// Gets the instance registered under T, or null.
        /// </summary>
        T Get<T>() where T : class;

        /// <summary>
        /// Gets the instance registered under the exact type, or null.
        /// </summary>
        object Get(Type type);

        /// <summary>
        /// Registers the value under the type, replacing any earlier one, and returns it.
        /// </summary>
        object Register(Type type, object value);

        T Register<T>(T value) where T : class;

        TInstance Register<T, TInstance>() where T : class where TInstance : class, T, new();

        TInstance Register<TInstance>() where TInstance : class, new();

        /// <summary>
        /// Builds a new T whose constructor parameters are taken from the registered services, or
        /// returns null when no constructor can be satisfied.
        /// </summary>
        T CreateInstance<T>() where T : class;

        object CreateInstance(Type type);

        /// <summary>
        /// Gets every registered instance once.
        /// </summary>
        IEnumerable<object> GetAll();
    }
}
