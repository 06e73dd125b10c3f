using System;

namespace Daldevel.Launcher.Utilities
{
    public static class VariableUtility
    {
        /// <summary>
        /// Replaces each %NAME% with the value of the environment variable NAME. Names that are not
        /// defined stay as written, and null stays null.
        /// </summary>
        public static string ExpandVariables(string value)
        {
            return value == null ? null : Environment.ExpandEnvironmentVariables(value);
        }
    }
}
