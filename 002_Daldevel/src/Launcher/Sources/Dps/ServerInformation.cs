/*
 * Describes a server's login options: the authentication modes it allows, the Azure AD client,
 * tenant, resource and redirect settings, its name and description, its public key, a system
 * message and the token lifetime. The identifying strings start empty. SystemMessage and PublicKey
 * stay null until they are set.
 */
using System;
using Daldevel.Launcher.Sources.Common;

namespace Daldevel.Launcher.Sources.Dps
{
    [Serializable]
    public class ServerInformation
    {
        public string AzureADClientID { get; set; } = string.Empty;
        public string AzureADRedirectUri { get; set; } = string.Empty;
        public string AzureADResourceId { get; set; } = string.Empty;
        public string AzureADTenantID { get; set; } = string.Empty;
        /// <summary>
        /// Each AuthenticationWith flag switches one login source on or off on its own, so any mix
        /// of them can be enabled.
        /// </summary>
        public bool AuthenticationWithAzureAD { get; set; }
        public bool AuthenticationWithDatabase { get; set; }
        public bool AuthenticationWithDomain { get; set; }
        public bool AuthenticationWithLocalMachine { get; set; }
        public bool AuthenticationWithMembership { get; set; }
        public bool LoginEmailEnabled { get; set; }
        public bool PamEnabled { get; set; }
        public string ServerDescription { get; set; } = string.Empty;
        public string Servername { get; set; } = string.Empty;
        public PublicKey PublicKey { get; set; }
        public string SystemMessage { get; set; }
        /// <summary>
        /// An int whose unit is not given here.
        /// </summary>
        public int TokenValidTime { get; set; }
        public bool WindowsAuthenticationEnabled { get; set; }
    }
}
