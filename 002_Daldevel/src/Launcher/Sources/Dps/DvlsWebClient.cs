/*
 * Sends REST requests to the server and handles the login handshake for it. Each request gets an
 * optional profiler header and a bearer Authorization header. A 401 response triggers a fresh
 * sign-in through WebSourceManager, and the request is then retried with the new client's token,
 * session key and bearer token. Before a login, the password is encrypted in one of two ways. If
 * the server publishes an RSA public key, the password is AES-encrypted with a session key and
 * that key is RSA-encrypted. Otherwise the password is 3DES-encrypted with a key derived from
 * Key(). The server information that holds the public key is fetched lazily, at most once per
 * successful fetch.
 */
using System;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Daldevel.Launcher.Api;
using Daldevel.Launcher.Api.Helpers;
using Daldevel.Launcher.Managers;
using Daldevel.Launcher.Sources.Common;
using Daldevel.Launcher.Sources.Common.Entities;
using Daldevel.Launcher.Sources.Dps.Models;
using Newtonsoft.Json.Linq;

namespace Daldevel.Launcher.Sources.Dps
{
    public class DvlsWebClient : RestClient
    {
        /// <summary>
        /// Separate from serverPublicKey so that a fetch which returned no key is not repeated on
        /// the next access.
        /// </summary>
        private bool hasRequestedServerinformation;
        private PublicKey serverPublicKey;

        public DvlsWebClient(string baseAddress)
            : base(baseAddress)
        {
        }

        public bool ProfilerEnabled { get; set; }

        public string BearerToken { get; set; }

        public PublicKey ServerPublicKey
        {
            get
            {
                // Blocks the caller until the async fetch finishes. If GetServerInformationAsync
                // throws, the exception surfaces here, the flag stays false, and the next access
                // tries again.
                if (!hasRequestedServerinformation)
                {
                    var serverInformation = Task.Run(() =>
                        GetServerInformationAsync()).Result;

                    hasRequestedServerinformation = true;

                    // A missing response or missing Data leaves the key null, which makes
                    // EncryptPassword fall back to the 3DES branch.
                    serverPublicKey = serverInformation != null && serverInformation.Data != null ? serverInformation.Data.PublicKey : null;
                }

                return serverPublicKey;
            }
        }

        public bool UserCanceled { get; set; }

        /// <summary>
        /// The token is sent exactly as stored, with no scheme prefix added. A null, empty or
        /// whitespace token sends no Authorization header.
        /// </summary>
        protected override void SetRequestHeaders(HttpWebRequest request)
        {
            if (request == null)
            {
                return;
            }

            if (ProfilerEnabled)
            {
                request.Headers.Add("profiler", "true");
            }

            if (!string.IsNullOrWhiteSpace(BearerToken))
            {
                request.Headers.Add("Authorization", BearerToken);
            }
        }

        /// <summary>
        /// Only a 401 is handled; every other failure leaves retry unchanged. The cast requires the
        /// current web source to be a DvlsWebSource, whose WebClient is the client created by the
        /// new sign-in.
        /// </summary>
        protected override void HandleWebException(WebException ex, ref bool retry)
        {
            var response = ex.Response as HttpWebResponse;

            if (response?.StatusCode == HttpStatusCode.Unauthorized)
            {
                var webSource = LauncherApp.Current.Get<WebSourceManager>().CurrentWebSource;

                // Let's retry by logging in again
                if (LauncherApp.Current.Get<WebSourceManager>().TryLoginAsync(true, webSource).Result)
                {
                    // The sign-in made a new client for the source; the request is resent with its login.
                    var client = ((DvlsWebSource)webSource).WebClient;
                    // All three values must be copied together, since requests authenticate with
                    // the token and EncryptPassword reuses SessionKey.
                    TokenId = client.TokenId;
                    SessionKey = client.SessionKey;
                    BearerToken = client.BearerToken;
                    retry = true;
                }
            }
        }

        private static string Key()
        {
            return "<legacy-password-key>";
        }

        /// <summary>
        /// Returns null for a null or whitespace password. Otherwise the UTF-8 bytes are
        /// AES-encrypted with the session key and hex-encoded, so each output byte becomes two
        /// characters.
        /// </summary>
        private string EncryptPassword(string password, byte[] currentSessionKey)
        {
            if (string.IsNullOrWhiteSpace(password))
            {
                return null;
            }

            byte[] container = Encoding.UTF8.GetBytes(password);
            byte[] result = AdvancedEncryptionUtility.AesWithIVEncrypt(container, currentSessionKey);

            return StringHelper.ByteArrayToHexString(result);
        }

        /// <summary>
        /// Fills SafePassword (and SafeSessionKey in the RSA case) and clears Password. It returns
        /// the session key the server must now use, or null when no password was sent or 3DES
        /// encryption failed.
        /// </summary>
        private byte[] EncryptPassword(LoginParameters parameters)
        {
            // A key from an earlier login is reused; a new random key is generated only when none
            // exists.
            byte[] sessionKey = SessionKey;

            if (ServerPublicKey != null)
            {
                if (sessionKey == null || sessionKey.Length == 0)
                {
                    using (var aes = new AesCryptoServiceProvider())
                    {
                        aes.GenerateKey();
                        sessionKey = aes.Key;
                    }
                }

                parameters.SafePassword = this.EncryptPassword(parameters.Password, sessionKey);
                // Cleared so the plain password is not serialized into the login JSON that
                // LoginAsync builds from these parameters.
                parameters.Password = null;

                using (var rsaCryptoService = new RSACryptoServiceProvider())
                {
                    // The serverPublicKey field was filled by the ServerPublicKey getter on the
                    // check above, which is why it can be read directly here.
                    var key = new RSAParameters
                    {
                        Exponent = StringHelper.HexStringToByteArray(serverPublicKey.Exponent),
                        Modulus = StringHelper.HexStringToByteArray(serverPublicKey.Modulus)
                    };

                    rsaCryptoService.ImportParameters(key);

                    // The RSA-encrypted payload is the hex text of the key, not the raw bytes. For
                    // example, a 32-byte key becomes 64 hex characters, which become 64 ASCII
                    // bytes before encryption with PKCS#1 v1.5 padding (false).
                    var sessionKeyString = StringHelper.ByteArrayToHexString(sessionKey);

                    byte[] toEncrypt = Encoding.ASCII.GetBytes(sessionKeyString);

                    parameters.SafeSessionKey = StringHelper.ByteArrayToHexString(rsaCryptoService.Encrypt(toEncrypt, false));
                }
            }
            else
            {
                // An empty or null password is passed through unchanged, and null is returned, so
                // LoginAsync stores a null SessionKey.
                if (string.IsNullOrEmpty(parameters.Password))
                {
                    parameters.SafePassword = parameters.Password;
                    return null;
                }

                try
                {
                    TripleDESCryptoServiceProvider des = new TripleDESCryptoServiceProvider();
                    MD5CryptoServiceProvider hashMD5 = new MD5CryptoServiceProvider();

                    // MD5 yields 16 bytes, which 3DES accepts as a two-part key. The output is
                    // Base64 rather than the hex used in the RSA branch.
                    byte[] keyArray = hashMD5.ComputeHash(Encoding.ASCII.GetBytes(Key()));
                    des.Key = keyArray;
                    des.Mode = CipherMode.ECB;

                    byte[] encryptBuffer = Encoding.UTF8.GetBytes(parameters.Password);
                    byte[] result = des.CreateEncryptor().TransformFinalBlock(encryptBuffer, 0, encryptBuffer.Length);

                    parameters.SafePassword = Convert.ToBase64String(result);
                    parameters.Password = null;
                }
                catch (Exception)
                {
                    // On any failure Password is left as it was and SafePassword is not set.
                    return null;
                }
            }

            return sessionKey;
        }
        
        public Task<InfoDataEntity<SessionSettings>> GetSessionSettingsAsync(string id)
        {
            return GetInfoDataRequestAsync<SessionSettings>("launcher/" + id);
        }

        public Task<InfoDataEntity<string>> AddLogEntryAsync(Guid id)
        {
            var deviceManager = LauncherApp.Current.Get<DeviceManager>();
            // The response Data is a string that LogSessionOpenedAsync parses as a Guid.
            return GetInfoDataRequestAsync<string>($"/launcher/logopened/{id}?platform={deviceManager.Platform}");
        }

        public Task<SaveInfoEntity> UpdateLogEntryEndAsync(Guid logID, int activeTime)
        {
            // The active time is posted as its decimal text, for example 125 becomes "125".
            return PostRequestAsync($"/launcher/logclosed/{logID}", activeTime.ToString());
        }

        public async Task<QuickLaunchQueryResult> GetSessionsByName(string name)
        {
            var result = await PostRequestAsync<string, InfoDataEntity<QuickLaunchQueryResult>>("/launcher/search", name);
            // Yields null both when no response object comes back and when the result is anything
            // other than Success.
            return result?.Result == Common.Enums.SaveResult.Success ? result.Data : null;
        }

        public Task<InfoDataEntity<ServerInformation>> GetServerInformationAsync(CancellationToken cancellationToken = default)
        {
            return GetInfoDataRequestAsync<ServerInformation>("/server-information", false, cancellationToken);
        }

        public Task<InfoDataEntity<Sources.Dps.Entities.LoginEntity>> LoginWithPartialAsync(string userName, LoginParameters parameters, CancellationToken cancellationToken)
        {
            // For example, with Windows authentication the route is "/loginWindows/partial/",
            // otherwise "/login/partial/".
            string route = (UseWindowsAuthentication ? "/loginWindows/" : "/login/") + "partial/";

            return LoginAsync(route, userName, parameters, cancellationToken);
        }

        /// <summary>
        /// All errors are swallowed so that logout can proceed to reset local state even when the
        /// server is unreachable.
        /// </summary>
        public async Task LogOutAsync()
        {
            try
            {
                await GetInfoDataRequestAsync<Sources.Dps.Entities.LoginEntity>("/logout");
            }
            catch
            {
            }
        }

        public Task<InfoDataEntity<Sources.Dps.Entities.AccountInfoEntity>> GetAccountInfoAsync()
        {
            return GetInfoDataRequestAsync<Sources.Dps.Entities.AccountInfoEntity>("/account");
        }

        public async Task<bool> IsLoggedAsync()
        {
            return await GetBoolRequestAsync("/is-logged");
        }

        /// <summary>
        /// EncryptPassword must run before JObject.FromObject so that only the encrypted fields are
        /// serialized. The same parameter object is sent under both property names.
        /// </summary>
        private async Task<InfoDataEntity<Sources.Dps.Entities.LoginEntity>> LoginAsync(string route, string userName, LoginParameters parameters, CancellationToken cancellationToken)
        {
            parameters ??= new LoginParameters();
            byte[] newSessionKey = EncryptPassword(parameters);
            CleanLoginParameters(parameters);

            JObject o = JObject.FromObject(parameters);

            JObject postObject = new JObject()
            {
                { "userName", userName },
                { "LoginParameters", o },
                { "RDMOLoginParameters", o }
            };

            var infoDataEntity = await GetInfoDataFromBodyRequestAsync<JObject, Sources.Dps.Entities.LoginEntity>(route, postObject, false, cancellationToken);

            if (infoDataEntity.Data != null)
            {
                // TokenId changes only when the server returned login data.
                TokenId = infoDataEntity.Data.TokenId;
            }

            // Set on every call, even on a failed or two-factor response. The key therefore
            // matches the one just encrypted for the server, or is null when no password was sent.
            SessionKey = newSessionKey;
            return infoDataEntity;
        }

        public async Task<InfoDataEntity<bool>> ValidateTokenAsync()
        {
            return await GetInfoDataRequestAsync<bool>("/validate_token");
        }

        /// <summary>
        /// The literal "nil" repository ID is sent as null.
        /// </summary>
        private void CleanLoginParameters(LoginParameters parameters)
        {
            if (!string.IsNullOrWhiteSpace(parameters.RepositoryID) && parameters.RepositoryID == "nil")
            {
                parameters.RepositoryID = null;
            }
        }

        /// <summary>
        /// Sends an email with the validation code.
        /// </summary>
        public Task<SaveInfoEntity> SendEmailValidationCodeAsync(ValidationCodeParameters parameters)
        {
            // DvlsWebSource calls this with null parameters right before prompting for the emailed
            // code.
            return PostRequestAsync("2fa/send-validation-code-email", parameters);
        }

        /// <summary>
        /// Sends an sms with the validation code.
        /// </summary>
        public Task<InfoDataEntity<string>> SendSmsValidationCodeAsync(ValidationCodeParameters parameters)
        {
            // Returns the server's data string. DvlsWebSource passes null and ignores the result.
            return GetInfoDataFromBodyRequestAsync<ValidationCodeParameters, string>("2fa/send-validation-code-sms", parameters);
        }
    }
}
