/*
 * Immutable pairing of one Duo device with the capability chosen for it, both fixed by the
 * constructor.
 */
using Daldevel.Launcher.TwoFactor.Duo;

namespace Daldevel.Launcher.Sources.Authentication
{
    public class DuoTwoFactorDeviceChoice
    {
        public DuoTwoFactorDeviceChoice(DuoTwoFactorDevice device, DuoTwoFactorCapability action)
        {
            Device = device;
            Action = action;
        }

        public DuoTwoFactorDevice Device { get; }
        public DuoTwoFactorCapability Action { get; }
    }
}
