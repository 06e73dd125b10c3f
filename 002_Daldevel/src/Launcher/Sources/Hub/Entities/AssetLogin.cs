/*
 * Carries the fields posted to the token endpoint at login. The Safe-prefixed values hold
 * encrypted or wrapped data in hex form, as HubWebClient.LoginAsync fills SafePassword and
 * SafeSessionKey.
 */
using System;

namespace Daldevel.Launcher.Sources.Hub.Entities
{
    public class AssetLogin
    {
        /// <summary>
        /// Every string starts empty rather than null.
        /// </summary>
        public AssetLogin()
        {
            DisplayName = string.Empty;
            Locale = String.Empty;
            Email = String.Empty;
            SafeNewPassword = string.Empty;
            SafePassword = string.Empty;
            SafeSessionKey = string.Empty;
            SafeValidationCode = string.Empty;
        }

        public string DisplayName { get; set; }

        public string Locale { get; set; }

        public string Email { get; set; }

        public string SafeNewPassword { get; set; }

        public string SafePassword { get; set; }

        public string SafeSessionKey { get; set; }

        public string SafeValidationCode { get; set; }
    }
}
