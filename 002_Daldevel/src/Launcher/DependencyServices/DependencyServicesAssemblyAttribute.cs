using System;

namespace Daldevel.Launcher.DependencyServices
{
    /// <summary>
    /// Marks an assembly to be indexed for all dependency services.
    /// </summary>
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = false)]
    public class DependencyServicesAssemblyAttribute : Attribute
    {
    }
}
