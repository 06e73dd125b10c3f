/*
 * Every call goes through SendCoreAsync, which builds the URL, sends the request and, on a failing
 * status, reads the body and throws before anyone sees the response. SendAsync then reads the
 * successful body as JSON into the asked result type and disposes the response. LoginAsync keeps
 * only the status code and reads no body. GetEntry is the one call that blocks the calling thread
 * until the answer arrives.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace Daldevel.Hub.Clients
{
    /// <summary>
    /// The Hub's web API over JSON, below {baseUrl}/api. The HttpClient given carries the
    /// authentication. An answer outside 2xx throws an ApiException holding its status and body.
    /// </summary>
    public class HubClient
    {
        private readonly string baseUrl;
        private readonly HttpClient httpClient;

        public HubClient(string baseUrl, HttpClient httpClient)
        {
            this.baseUrl = baseUrl.TrimEnd('/');
            this.httpClient = httpClient;
        }

        public Task<HealthzResult> GetHealthzAsync()
        {
            return SendAsync<HealthzResult>(HttpMethod.Get, "healthz");
        }

        /// <summary>
        /// The signed-in user and the hub key encrypted to the user's key; 403 with the
        /// ForbidResultReason as the body when the user may not sign in.
        /// </summary>
        public Task<AuthenticationResult> PreLoginAsync()
        {
            return SendAsync<AuthenticationResult>(HttpMethod.Post, "authentication/pre-login");
        }

        public async Task<ApiResponse> LoginAsync()
        {
            // SendCoreAsync throws on any status outside 2xx, so the code returned here is always
            // a success code.
            using (var response = await SendCoreAsync(HttpMethod.Post, "authentication/login").ConfigureAwait(false))
            {
                return new ApiResponse { StatusCode = (int)response.StatusCode };
            }
        }

        public EntryResult GetEntry(Guid vaultId, Guid entryId)
        {
            // GetResult rethrows an ApiException as it is rather than wrapped in an
            // AggregateException.
            return SendAsync<EntryResult>(HttpMethod.Get, $"vaults/{vaultId}/entries/{entryId}").GetAwaiter().GetResult();
        }

        public Task<EntrySensitiveKeyResult> GetEntrySensitiveKeyAsync(Guid vaultId, Guid entryId)
        {
            return SendAsync<EntrySensitiveKeyResult>(HttpMethod.Get, $"vaults/{vaultId}/entries/{entryId}/sensitive-key");
        }

        public Task<EntryPasswordKeyResult> GetEntryPasswordKeyAsync(Guid vaultId, Guid entryId)
        {
            return SendAsync<EntryPasswordKeyResult>(HttpMethod.Get, $"vaults/{vaultId}/entries/{entryId}/password-key");
        }

        private async Task<T> SendAsync<T>(HttpMethod method, string path)
        {
            using (var response = await SendCoreAsync(method, path).ConfigureAwait(false))
            {
                return JsonConvert.DeserializeObject<T>(await response.Content.ReadAsStringAsync().ConfigureAwait(false));
            }
        }

        private async Task<HttpResponseMessage> SendCoreAsync(HttpMethod method, string path)
        {
            var response = await httpClient.SendAsync(new HttpRequestMessage(method, $"{baseUrl}/api/{path}")).ConfigureAwait(false);
            if (!response.IsSuccessStatusCode)
            {
                // The body is read before Dispose, because disposing the response also disposes
                // its content.
                var body = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                response.Dispose();
                throw new ApiException((int)response.StatusCode, body);
            }

            // The caller owns the returned response and must dispose it, as both callers do with
            // using.
            return response;
        }
    }
}
