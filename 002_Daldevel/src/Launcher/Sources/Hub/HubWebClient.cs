/*
 * Talks to the hub REST API on top of RestClient, adding a bearer token to each request when one
 * is set. When a call fails with 401, the OnRefreshToken subscriber is asked for a new token. A
 * non-null answer replaces BearerToken and asks the base class to retry. LoginAsync first reads
 * the server's public key, then creates a fresh session key and sends the master key encrypted
 * with it. Later entry reads decrypt their payloads through the base's SessionDecrypt.
 */
using System;
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Daldevel.Launcher.Api;
using Daldevel.Launcher.Api.Helpers;
using Daldevel.Launcher.Api.Serialization;
using Daldevel.Launcher.Sources.Common;
using Daldevel.Launcher.Sources.Common.Entities;
using Daldevel.Launcher.Sources.Common.Enums;
using Daldevel.Launcher.Sources.Hub.Entities;

namespace Daldevel.Launcher.Sources.Hub
{
    public class HubWebClient : RestClient
    {
        /// <summary>
        /// With several subscribers, the refresh uses the value returned by the last one. Returning
        /// null leaves the token unchanged and asks for no retry.
        /// </summary>
        public event Func<string> OnRefreshToken;
        
        public string BearerToken { get; set; }
        
        public HubWebClient(string apiUrl) : base(apiUrl)
        {
        }

        protected override void SetRequestHeaders(HttpWebRequest request)
        {
            if (request == null)
                return;
            
            // A null, empty or whitespace token adds no Authorization header at all.
            if (!string.IsNullOrWhiteSpace(this.BearerToken))
                request.Headers.Add("Authorization", "Bearer " + BearerToken);
        }

        protected override void HandleWebException(WebException ex, ref bool retry)
        {
            var httpWebResponse = ex.Response as HttpWebResponse;
            // Only 401 responses lead to a refresh. Other statuses, and errors without a response,
            // leave retry as it was.
            if (httpWebResponse?.StatusCode == HttpStatusCode.Unauthorized)
            {
                var token = OnRefreshToken?.Invoke();
                if (token != null)
                {
                    BearerToken = token;
                    retry = true;
                }
            }
        }

        public async Task<InfoDataEntity<AssetToken>> LoginAsync(string displayName, string locale, string email, System.Security.SecureString masterKey)
        {
            // The server's public key is needed to wrap the session key, so with no server
            // information the login stops with an error result before anything is posted.
            var asset = (await this.GetServerInformationAsync()).Data;
            if (asset == null)
            {
                return new InfoDataEntity<AssetToken>(SaveResult.Error);
            }
            
            // Each login makes a new 32-byte key, replacing any earlier SessionKey.
            SessionKey = AdvancedEncryptionUtility.GenerateRandomKey(32);
            
            // The master key is turned into a plain string, UTF-8 encoded, AES-encrypted with the
            // session key and hex-encoded. The session key itself goes to the server only in
            // RSA-wrapped form.
            var login = new AssetLogin
            {
                DisplayName = displayName,
                Locale = locale,
                Email = email,
                SafePassword = StringHelper.ByteArrayToHexString(AdvancedEncryptionUtility.AesWithIVEncrypt(Encoding.UTF8.GetBytes(SecureStringHelper.ToString(masterKey)), SessionKey)),
                SafeSessionKey = WrapSessionKey(asset.PublicKey, SessionKey)
            };

            try
            {
                var loginResult = await PostRequestAsync<AssetLogin, InfoDataEntity<AssetToken>>("/hub/v1/tokens", login);
                // TokenId is set only on success; on failure it keeps its earlier value.
                if (loginResult.Result == SaveResult.Success)
                {
                    this.TokenId = loginResult.Data.ID;
                }
                return loginResult;
            }
            catch 
            {
                // Any exception from the post, including transport or deserialization errors,
                // becomes a plain error result.
                return new InfoDataEntity<AssetToken>(SaveResult.Error);
            }
        }

        /// <summary>
        /// The exponent and modulus arrive as hex strings. The key is hex-encoded before
        /// encryption, so a 32-byte key becomes 64 ASCII bytes. Passing false selects PKCS#1 v1.5
        /// padding rather than OAEP, and the ciphertext is returned hex-encoded.
        /// </summary>
        private string WrapSessionKey(Common.PublicKey publicKey, byte[] sessionKey)
        {
            var rsaParameters = new RSAParameters();
            rsaParameters.Exponent = StringHelper.HexStringToByteArray(publicKey.Exponent);
            rsaParameters.Modulus = StringHelper.HexStringToByteArray(publicKey.Modulus);

            using (var rsa = new RSACryptoServiceProvider())
            {
                rsa.ImportParameters(rsaParameters);
                var hexString = StringHelper.ByteArrayToHexString(sessionKey);
                var asciiBytes = Encoding.ASCII.GetBytes(hexString);
                var encryptedAsciiBytes = rsa.Encrypt(asciiBytes, false);

                return StringHelper.ByteArrayToHexString(encryptedAsciiBytes);
            }
        }
        
        public Task<InfoDataEntity<AssetServerInformation>> GetServerInformationAsync(CancellationToken handlerCancellationToken = default)
        {
            return GetInfoDataRequestAsync<AssetServerInformation>("/hub/v1/server-information", true, handlerCancellationToken);
        }
        
        public async Task<InfoDataEntity<SessionSettings>> GetSessionSettingsAsync(Guid id)
        {
            var response = await GetInfoDataRequestAsync<string>($"/launcher/v1/entries/{id}");
            // A missing response, a non-success result or null data all map to an error result,
            // with no decryption attempted.
            if (response?.Result != SaveResult.Success || response.Data == null)
            {
                return new InfoDataEntity<SessionSettings>(SaveResult.Error);
            }
            // The entry comes as a hex string. It is turned into bytes, decrypted through
            // SessionDecrypt, read as UTF-8 and deserialized into the settings.
            return new InfoDataEntity<SessionSettings>(LauncherSerializer.Deserialize<SessionSettings>(Encoding.UTF8.GetString(SessionDecrypt(StringHelper.HexStringToByteArray(response.Data)))));
        }

        public async Task<QuickLaunchQueryResult> GetSessionsByName(string name)
        {
            var response = await GetInfoDataRequestAsync<QuickLaunchQueryResult>($"/launcher/v1/entries/?name={name}");
            // Returns null rather than an empty result when the request does not succeed.
            return response?.Result == SaveResult.Success ? response.Data : null;
        }
    }
}
