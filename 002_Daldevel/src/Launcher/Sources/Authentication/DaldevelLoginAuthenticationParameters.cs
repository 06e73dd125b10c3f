/*
 * Settings for the device sign-in: the authority and endpoints to call, the client ID, the scopes,
 * the key set that checks ID token signatures, and the key pair whose public key goes with the
 * device request. The setters are internal, so only this assembly fills them in.
 */
using Daldevel.Cryptography;
using IdentityModel.Jwk;

namespace Daldevel.Launcher.Sources.Authentication
{
    public class DaldevelLoginAuthenticationParameters
    {
        public string Authority { get; internal set; }

        public string DeviceEndpoint { get; internal set; }

        public string TokenEndpoint { get; internal set; }

        public string RedirectUri { get; internal set; }

        public string ClientID { get; internal set; }

        public string[] Scope { get; internal set; }

        public JsonWebKeySet JwtKeys { get; internal set; }

        public KeyPair Keys { get; internal set; }
    }
}
