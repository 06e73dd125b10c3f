using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Daldevel.Launcher.DependencyServices
{
    /// <summary>
    /// Provides all types, in the assemblies given by the <see cref="IDependencyServiceAssemblyProvider"/>, which are annotated with the <see cref="DependencyServiceAttribute"/>.
    /// </summary>
    public class AttributeDependencyServiceTypeProvider : IDependencyServiceTypeProvider
    {
        private readonly IDependencyServiceAssemblyProvider assemblyProvider;

        /// <summary>
        /// Creates a new instance with the specified <see cref="IDependencyServiceAssemblyProvider"/>.
        /// <para>It provides access to the assemblies containing all types, which should be provided by this <see cref="IDependencyServiceTypeProvider"/>.</para>
        /// </summary>
        /// <param name="assemblyProvider">The provider of all assemblies where the types are located.</param>
        public AttributeDependencyServiceTypeProvider(IDependencyServiceAssemblyProvider assemblyProvider)
        {
            this.assemblyProvider = assemblyProvider;
        }


        /// <inheritdoc />
        public IEnumerable<Type> GetServiceTypes()
        {
            var assemblies = this.assemblyProvider.GetAssemblies().ToArray();

            var dictionary = new Dictionary<Type, Type>();
            // GetTypes throws ReflectionTypeLoadException when any type in an assembly cannot be
            // loaded, and that aborts the whole scan.
            foreach (var implementationType in assemblies.SelectMany(a => a.GetTypes()))
            {
                foreach (var attribute in implementationType.GetCustomAttributes<DependencyServiceAttribute>())
                {
                    var serviceType = attribute?.ServiceType;
                    if (serviceType != null && !implementationType.IsAbstract)
                    {
                        // The highest priority wins for each service type, and on a tie the type
                        // found later replaces the earlier one. For example, if A has priority 5
                        // and B has priority 5, B wins when scanned after A. If B had priority 4,
                        // A would keep the slot.
                        if (!dictionary.TryGetValue(serviceType, out var existingImplementationType) ||
                            existingImplementationType.GetCustomAttributes<DependencyServiceAttribute>().First(a => a.ServiceType == serviceType).Priority <= attribute.Priority)
                        {
                            dictionary[serviceType] = implementationType;
                        }
                    }
                }
            }

            // One class can win several service types, so its duplicates are removed here.
            return dictionary.Values.Distinct().ToArray();
        }
    }
}
