/*
 * Supplies, through one method, a sequence of assemblies chosen by the implementation.
 */
using System.Collections.Generic;
using System.Reflection;

namespace Daldevel.Launcher.DependencyServices
{
    public interface IDependencyServiceAssemblyProvider
    {
        IEnumerable<Assembly> GetAssemblies();
    }
}
