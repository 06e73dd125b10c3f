/*
 * A flag set of login methods, each one bit, so methods combine.
 */
using System;

namespace Daldevel.Launcher.Sources.Authentication
{
    [Flags]
    public enum LoginMethod
    {
        None = 0,
        Membership = 1 << 0,
        AzureAD = 1 << 1,
        DaldevelLogin = 1 << 2,
    }
}
