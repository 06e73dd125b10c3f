using System.Collections.Generic;
using Daldevel.Launcher.Sources.Dps.Models;
using Daldevel.Launcher.TwoFactor.Duo;
using Xunit;

namespace Daldevel.Tests.Dvls
{
    public class DuoDeviceTests
    {
        // The devices of a Duo sign-in are handed to the user as one flags value each; a device
        // that lists no capability, such as a hardware token, is offered with none.
        [Fact]
        public void ADeviceWithoutCapabilitiesIsOfferedWithNone()
        {
            var device = new DuoDevice { Device = "token-1", DisplayName = "Token", Capabilities = new List<string>() };

            Assert.Equal(DuoTwoFactorCapability.None, device.ToDuoTwoFactorDevice().Capabilities);
        }
    }
}
