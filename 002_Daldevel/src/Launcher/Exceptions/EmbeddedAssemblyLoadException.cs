/*
 * Exception type that carries an assembly name beside its message, so a handler can report which
 * assembly the failure concerns.
 */
using System;

namespace Daldevel.Launcher.Exceptions
{
    public class EmbeddedAssemblyLoadException : Exception
    {
        public string AssemblyName { get; }
        public EmbeddedAssemblyLoadException(string assemblyName, string message) : base(message)
        {
            AssemblyName = assemblyName;
        }
    }
}
