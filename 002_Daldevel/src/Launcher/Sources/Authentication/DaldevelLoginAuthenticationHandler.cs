/*
 * Runs an OAuth device-authorization sign-in in two steps that must be called in order.
 * RequestDeviceCode posts the client ID, scopes and public key to the device endpoint, resets the
 * shared static flags and publishes the user code. PollTokenAsync then posts the device code to
 * the token endpoint on a background task. It stops when a 200 reply arrives, when
 * AuthenticationCancelled is set, or after one minute. A successful token reply is validated into
 * claims and turned into credentials, and the static flags let other code follow progress without
 * awaiting the task.
 */
using Daldevel.Launcher.Managers;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;

namespace Daldevel.Launcher.Sources.Authentication
{
    public static partial class DaldevelLoginAuthenticationHandler
    {
        /// <summary>
        /// Process-wide state shared by both steps: RequestDeviceCode clears all three flags.
        /// PollTokenAsync sets AuthenticationComplete on success and DeviceTimeoutHit when its loop
        /// ends without a cancel. The loop reads AuthenticationCancelled, so setting it stops
        /// further polling; because the fields are static, one sign-in at a time is tracked.
        /// </summary>
        public static bool AuthenticationComplete;
        public static bool AuthenticationCancelled;
        public static bool DeviceTimeoutHit;

        /// <summary>
        /// The code the user confirms in the browser, for the loading window to show.
        /// </summary>
        public static string UserCode;

        /// <summary>
        /// Asks the device endpoint for a device code and the code the user confirms.
        /// </summary>
        internal static DeviceAuthenticationResult RequestDeviceCode(HttpClient httpClient, DaldevelLoginAuthenticationParameters authParams)
        {
            HttpRequestMessage requestMessage = GetRequestMessage(authParams);
            // Blocks the calling thread on .Result until the body is read. The status code is not
            // inspected; only whether the body deserializes to an object decides the outcome
            // below.
            HttpResponseMessage response = httpClient.SendAsync(requestMessage).Result;
            string messageContent = response.Content.ReadAsStringAsync().Result;
            DeviceAuthenticationResult content = JsonConvert.DeserializeObject<DeviceAuthenticationResult>(messageContent);

            // An empty or "null" body deserializes to null; the flags and UserCode are then left
            // as they were, and the caller gets null.
            if (content == null)
            {
                LauncherApp.Current.Get<LogManager>().LogError("Error obtaining device login request");
                return null;
            }

            // Cleared before polling starts so that values from an earlier attempt do not carry
            // into this one.
            AuthenticationComplete = false;
            AuthenticationCancelled = false;
            DeviceTimeoutHit = false;
            UserCode = content.UserCode;

            return content;
        }

        /// <summary>
        /// Polls the token endpoint until the user has approved the device code; the task gives
        /// the signed-in user's credentials, or null.
        /// </summary>
        internal static Task<DaldevelLoginCredentials> PollTokenAsync(HttpClient httpClient, DaldevelLoginAuthenticationParameters authParams, DeviceAuthenticationResult content)
        {
            // The task body captures this variable and returns it, so it stays null unless a 200
            // token reply was turned into credentials.
            DaldevelLoginCredentials credentials = null;

            return Task.Run(async () =>
            {
                try
                {
                    // Interval is the server's wait in seconds between polls; for example, 5 gives
                    // one request about every 5 seconds plus request time. The loop stops one
                    // minute from now, whatever the device code's own expiry.
                    TimeSpan pollingInterval = TimeSpan.FromSeconds(content.Interval);
                    DateTime stopPollingDateTime = DateTime.Now.AddMinutes(1);
                    // The cancel flag is checked only here, so a cancel takes effect after the
                    // current request and sleep finish.
                    while (DateTime.Now < stopPollingDateTime && !AuthenticationCancelled)
                    {
                        HttpRequestMessage httpRequestMessage = new HttpRequestMessage(HttpMethod.Post, authParams.TokenEndpoint)
                        {
                            Content = new FormUrlEncodedContent
                            (
                                new Dictionary<string, string>
                                {
                                    { "grant_type", "urn:ietf:params:oauth:grant-type:device_code" },
                                    { "client_id", authParams.ClientID },
                                    { "device_code", content.DeviceCode }
                                }
                            )
                        };

                        HttpResponseMessage tokenResponse = await httpClient.SendAsync(httpRequestMessage);
                        string tokenResult = await tokenResponse.Content.ReadAsStringAsync();
                        DeviceTokenAuthenticationResult deviceAuthTokenResult = JsonConvert.DeserializeObject<DeviceTokenAuthenticationResult>(tokenResult);

                        // Any other status, such as a reply sent while the user has not yet
                        // approved, falls through to the sleep and another attempt.
                        if (tokenResponse.StatusCode == HttpStatusCode.OK)
                        {
                            // Checks the ID token against the authority, client ID and key set,
                            // then reads the username, picture and private_key claims; a claim
                            // that is missing gives null.
                            UserClaims userClaims = UserClaims.FromIdentityToken(deviceAuthTokenResult.IDToken, authParams.ClientID, authParams.Authority, authParams.JwtKeys);
                            string email = userClaims.GetClaimValue("username");
                            string gravatarImageUrl = userClaims.GetClaimValue("picture");
                            string privateKey = userClaims.GetClaimValue("private_key");
                            credentials = new DaldevelLoginCredentials(email, deviceAuthTokenResult.AccessToken, deviceAuthTokenResult.RefreshToken, gravatarImageUrl, privateKey);

                            AuthenticationComplete = true;
                            break;
                        }

                        // Blocks the pool thread for the interval instead of awaiting a delay.
                        System.Threading.Thread.Sleep(pollingInterval);
                    }

                    // Reached after the success break as well as after the deadline; only a cancel
                    // keeps DeviceTimeoutHit false.
                    if (!AuthenticationCancelled)
                    {
                        DeviceTimeoutHit = true;
                    }
                }
                catch (Exception ex)
                {
                    // A failure in a request, the JSON or the claims step is logged, and the task
                    // still completes with whatever credentials holds.
                    LauncherApp.Current.Get<LogManager>().LogException(ex);
                }

                return credentials;
            });
        }

        /// <summary>
        /// Builds the device request. Scopes are joined with spaces, so {"openid","profile"}
        /// becomes "openid profile", and the public half of the configured key pair is sent
        /// Base64url-encoded.
        /// </summary>
        private static HttpRequestMessage GetRequestMessage(DaldevelLoginAuthenticationParameters authParams)
        {
            FormUrlEncodedContent formContent = new FormUrlEncodedContent
            (
                new Dictionary<string, string>
                {
                    { "client_id", authParams.ClientID },
                    { "scope", string.Join(" ", authParams.Scope) },
                    { "auth_type", "none" },
                    { "public_key", Daldevel.Cryptography.Utils.EncodeToBase64UrlString(authParams.Keys.PublicKey) }
                }
            );

            formContent.Headers.ContentType = new MediaTypeHeaderValue("application/x-www-form-urlencoded");

            return new HttpRequestMessage(HttpMethod.Post, authParams.DeviceEndpoint)
            {
                Content = formContent
            };
        }
    }
}
