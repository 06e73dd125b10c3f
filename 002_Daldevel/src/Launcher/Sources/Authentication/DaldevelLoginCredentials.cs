/*
 * Result of a completed device sign-in. The email, picture URL and private key are fixed at
 * construction, and the bearer and refresh tokens can be replaced later.
 */
using Newtonsoft.Json;

namespace Daldevel.Launcher.Sources.Authentication
{
    public class DaldevelLoginCredentials
    {
        public DaldevelLoginCredentials(
            string email,
            string bearerToken,
            string refreshToken,
            string gravatarImageUrl,
            string privateKey)
        {
            Email = email;
            BearerToken = bearerToken;
            RefreshToken = refreshToken;
            GravatarImageUrl = gravatarImageUrl;
            PrivateKey = privateKey;
        }

        public string Email { get; }
        public string BearerToken { get; set; }
        public string RefreshToken { get; set; }
        public string GravatarImageUrl { get; }

        /// <summary>
        /// Json.NET skips this property, so the private key is left out of any JSON written from
        /// this object.
        /// </summary>
        [JsonIgnore]
        public string PrivateKey { get; }
    }
}
