/*
 * Holds the two-factor state of a login: the enabled type, the Duo device list and status flags,
 * and the email, phone, QR code and secret-key data used for codes.
 */
using System.Collections.Generic;
using Daldevel.Launcher.Sources.Dps.Enums;
using Daldevel.Launcher.Sources.Dps.Models;

namespace Daldevel.Launcher.Sources.Dps.Entities
{
    public class TwoFactorEntity
    {
        /// <summary>
        /// Each Duo device can be turned into a DuoTwoFactorDevice through
        /// DuoDevice.ToDuoTwoFactorDevice.
        /// </summary>
        public List<DuoDevice> DuoDevices { get; set; }
        public string DuoEnrollUrl { get; set; }
        public bool DuoIsAllow { get; set; }
        public bool DuoIsDeny { get; set; }
        public bool DuoIsNotEnroled { get; set; }
        public bool DuoIsUnableToConnect { get; set; }
        public string Email { get; set; }
        public string Phone { get; set; }
        public string QRCodeUrl { get; set; }
        public string SecretKey { get; set; }
        public TwoFactorAuthenticationType TwoFactorAuthenticationType { get; set; }
        public string UserName { get; set; }
    }
}
