using System;

namespace Daldevel.Launcher.DependencyServices
{
    /// <summary>
    /// Marks a class as dependency service implementation for the specified service type.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class DependencyServiceAttribute : Attribute
    {
        /// <summary>
        /// Creates a new instance with the provided service type.
        /// </summary>
        /// <param name="serviceType">The type of service this implementation provides.</param>
        /// <param name="priority">The priority of the implementation for the service type. When set to a higher value, a similar implementation with a lower priority will not be used.</param>
        public DependencyServiceAttribute(Type serviceType, int priority = 0)
        {
            // AllowMultiple lets one class serve several service types, each with its own
            // priority. A null serviceType makes the type provider ignore the attribute, and equal
            // priorities go to the type scanned later.
            ServiceType = serviceType;
            Priority = priority;
        }

        /// <summary>
        /// Gets the type of service this implementation provides.
        /// </summary>
        public Type ServiceType { get; }

        /// <summary>
        /// Gets the priority of the implementation for the service type. When set to a higher value, a similar implementation with a lower priority will not be used.
        /// </summary>
        public int Priority { get; }
    }
}
