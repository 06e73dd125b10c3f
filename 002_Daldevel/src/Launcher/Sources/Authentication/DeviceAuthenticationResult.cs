/*
 * Json.NET targets for the two device-flow replies: the device-code reply and the token reply. The
 * device reply's relative expires_in becomes an absolute time as soon as it is read.
 */
using Newtonsoft.Json;
using System;

namespace Daldevel.Launcher.Sources.Authentication
{
    public class DeviceAuthenticationResult
    {
        [JsonProperty("device_code")]
        public string DeviceCode { get; set; }

        /// <summary>
        /// Expiry time, computed on receipt from "expires_in", which is a duration in seconds.
        /// </summary>
        [JsonIgnore]
        public DateTimeOffset ExpiresIn { get; set; }

        /// <summary>
        /// Private, but Json.NET still binds it because of JsonProperty. Setting 600 stores now
        /// plus 600 seconds. Reading it 200 seconds later gives 400, and after expiry it stays at 0
        /// instead of going negative.
        /// </summary>
        [JsonProperty("expires_in")]
        private int ExpiresInSeconds
        {
            get { return (int)Math.Max(0, (ExpiresIn - DateTimeOffset.UtcNow).TotalSeconds); }
            set { ExpiresIn = DateTimeOffset.UtcNow.AddSeconds(value); }
        }

        [JsonProperty("interval")]
        public int Interval { get; set; }

        [JsonProperty("user_code")]
        public string UserCode { get; set; }

        [JsonProperty("verification_uri")]
        public string VerificationURI { get; set; }
    }

    public class DeviceTokenAuthenticationResult
    {
        [JsonProperty("access_token")]
        public string AccessToken { get; internal set; }

        [JsonProperty("error")]
        public string Error { get; internal set; }

        [JsonProperty("expires_in")]
        public int ExpiresIn { get; internal set; }

        [JsonProperty("id_token")]
        public string IDToken { get; internal set; }

        [JsonProperty("refresh_token")]
        public string RefreshToken { get; internal set; }

        [JsonProperty("scope")]
        public string Scope { get; internal set; }

        /// <summary>
        /// True when the reply had no error field or an empty one.
        /// </summary>
        public bool Success => string.IsNullOrEmpty(Error);

        [JsonProperty("token_type")]
        public string TokenType { get; internal set; }
    }
}
