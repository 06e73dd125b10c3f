using System;

namespace Daldevel.Launcher.Sources.Authentication
{
    /// <summary>
    /// The user cancelled a login step.
    /// </summary>
    public class CancellationException : Exception
    {
    }
}
