/*
 * Immutable bundle of the tenant, resource, client and redirect values for an Azure AD sign-in;
 * the constructor fixes each value and exposes it read-only.
 */
namespace Daldevel.Launcher.Sources.Authentication
{
    public class AzureADAuthenticationParameters
    {
        public AzureADAuthenticationParameters(string tenantID, string resourceID, string clientID,
            string redirectUri)
        {
            TenantID = tenantID;
            ResourceID = resourceID;
            ClientID = clientID;
            RedirectUri = redirectUri;
        }

        public string TenantID { get; }
        public string ResourceID { get; }
        public string ClientID { get; }
        public string RedirectUri { get; }
    }
}
