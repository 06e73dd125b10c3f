/*
 * Sits in the HttpClient pipeline over its own HttpClientHandler and writes the refreshed tokens
 * back into the shared credentials object, so later requests and other holders of it use them.
 * Other status codes pass through untouched.
 */
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using Daldevel.Launcher.Sources.Authentication;
using IdentityModel.Client;

namespace Daldevel.Launcher.Sources.Hub
{
    /// <summary>
    /// Sends the device login's access token with every Hub request. When the Hub answers 401,
    /// the token is refreshed once at the token endpoint with the refresh token, the credentials
    /// take the new tokens and the request is sent again.
    /// </summary>
    public class HubClientDelegate : DelegatingHandler
    {
        private readonly DaldevelLoginAuthenticationParameters parameters;
        private readonly DaldevelLoginCredentials credentials;

        public HubClientDelegate(DaldevelLoginAuthenticationParameters parameters, DaldevelLoginCredentials credentials) : base(new HttpClientHandler())
        {
            this.parameters = parameters;
            this.credentials = credentials;
        }

        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", credentials.BearerToken);
            var response = await base.SendAsync(request, cancellationToken).ConfigureAwait(false);
            // Any answer other than 401, or a missing refresh token, is returned as it came.
            if (response.StatusCode != HttpStatusCode.Unauthorized || string.IsNullOrEmpty(credentials.RefreshToken))
            {
                return response;
            }

            using (var tokenClient = new HttpClient())
            {
                var token = await tokenClient.RequestRefreshTokenAsync(new RefreshTokenRequest
                {
                    Address = parameters.TokenEndpoint,
                    ClientId = parameters.ClientID,
                    RefreshToken = credentials.RefreshToken
                }, cancellationToken).ConfigureAwait(false);

                // When the refresh fails, the original 401 response goes back to the caller.
                if (token.IsError)
                {
                    return response;
                }

                credentials.BearerToken = token.AccessToken;
                // A token answer without a new refresh token keeps the old one.
                credentials.RefreshToken = token.RefreshToken ?? credentials.RefreshToken;
            }

            // The first response is only disposed once a retry will replace it.
            response.Dispose();
            // The same request is sent a second time with the new token; a second 401 is returned
            // without another refresh.
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", credentials.BearerToken);
            return await base.SendAsync(request, cancellationToken).ConfigureAwait(false);
        }
    }
}
