using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Daldevel.Launcher.DependencyServices
{
    /// <summary>
    /// Provides all assemblies, in the current AppDomain, which are annotated with the <see cref="DependencyServicesAssemblyAttribute"/>.
    /// </summary>
    public class AppDomainDependencyServiceAssemblyProvider : IDependencyServiceAssemblyProvider
    {
        /// <inheritdoc />
        public IEnumerable<Assembly> GetAssemblies()
        {
            // Only assemblies already loaded when this is called are seen. An assembly loaded
            // later is missed until the next call.
            return AppDomain.CurrentDomain.GetAssemblies().Where(a => Attribute.IsDefined(a, typeof(DependencyServicesAssemblyAttribute)));
        }
    }
}
