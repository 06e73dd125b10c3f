/*
 * Supplies, through one method, a sequence of service types chosen by the implementation.
 */
using System;
using System.Collections.Generic;

namespace Daldevel.Launcher.DependencyServices
{
    public interface IDependencyServiceTypeProvider
    {
        IEnumerable<Type> GetServiceTypes();
    }
}
