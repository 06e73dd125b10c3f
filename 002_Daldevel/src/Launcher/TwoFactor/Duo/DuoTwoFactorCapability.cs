/*
 * Duo capability flags, with the same bit values as DuoCapability.
 */
using System;

namespace Daldevel.Launcher.TwoFactor.Duo
{
    [Flags]
    public enum DuoTwoFactorCapability
    {
        None = 0,
        Push = 1,
        Phone = 2,
        Sms = 4,
    }
}
