using System;
using System.Linq;
using System.Reflection;

namespace Daldevel.Launcher.DependencyServices
{
    /// <summary>
    /// Registers all <see cref="IDependencyServiceTypeProvider"/> types in the <see cref="IDependencyService"/>, by invoking constructors on the provided instances.
    /// <para>Types whose constructors cannot be satisfied yet are retried until no further type can be registered.</para>
    /// </summary>
    public class CascadingDependencyServiceTypeRegistrer : IDependencyServiceTypeRegistrer
    {
        private readonly IDependencyService dependencyService;
        private readonly IDependencyServiceTypeProvider provider;

        /// <summary>
        /// Creates a new instance with the specified <see cref="IDependencyService"/> and <see cref="IDependencyServiceTypeProvider"/>.
        /// </summary>
        /// <param name="dependencyService">The service on which this registrer should execute.</param>
        /// <param name="provider">The provider which exposes all types to register.</param>
        public CascadingDependencyServiceTypeRegistrer(IDependencyService dependencyService, IDependencyServiceTypeProvider provider)
        {
            this.dependencyService = dependencyService;
            this.provider = provider;
        }

        /// <inheritdoc />
        public void RegisterServices()
        {
            // Passes repeat until one registers nothing new. A type whose constructor needs
            // another listed service therefore succeeds in a later pass. Types that depend on each
            // other in a cycle never succeed and are only reported.
            var types = this.provider.GetServiceTypes().ToList();
            if (types.Count == 0)
            {
                return;
            }

            var providedTypes = types.ToArray();
            int previousCount;
            do
            {
                previousCount = types.Count;
                // Walks backwards so RemoveAt never shifts an index still to be visited. With [A,
                // B] where A needs B, B is built first and A succeeds in the same pass. With [B,
                // A], A waits for the second pass.
                for (var i = types.Count - 1; i >= 0; i--)
                {
                    var type = types[i];
                    var instance = this.dependencyService.CreateInstance(type);
                    if (instance != null)
                    {
                        foreach (var attribute in type.GetCustomAttributes<DependencyServiceAttribute>())
                        {
                            // The same instance is registered under every service type the class
                            // declares, but for one that another provided class declares with a
                            // higher priority.
                            if (!providedTypes.Any(t => t.GetCustomAttributes<DependencyServiceAttribute>().Any(a => a.ServiceType == attribute.ServiceType && a.Priority > attribute.Priority)))
                            {
                                this.dependencyService.Register(attribute.ServiceType, instance);
                            }
                        }

                        types.RemoveAt(i);
                    }
                }
            } while (types.Count < previousCount);

            // Leftover types are only written to the console, and no exception is raised.
            foreach (var type in types)
            {
                Console.WriteLine("Failed to initialize service " + type.Name);
            }
        }
    }
}
