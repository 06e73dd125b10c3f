using System;
using System.Net;
using System.Threading.Tasks;

namespace Daldevel.Launcher.Utilities
{
    public static class WindowsWebBrowserUtility
    {
        /// <summary>
        /// Returns the address of the host's /favicon.ico, over https, else http, when the host
        /// serves one; null for an empty host or when neither answers.
        /// </summary>
        public static async Task<string> GetFaviconAsync(string host)
        {
            if (string.IsNullOrEmpty(host))
            {
                return null;
            }

            foreach (var scheme in new[] { Uri.UriSchemeHttps, Uri.UriSchemeHttp })
            {
                var url = $"{scheme}://{host}/favicon.ico";
                try
                {
                    var request = WebRequest.CreateHttp(url);
                    request.Method = "HEAD";
                    using (var response = (HttpWebResponse)await request.GetResponseAsync())
                    {
                        if (response.StatusCode == HttpStatusCode.OK)
                        {
                            return url;
                        }
                    }
                }
                catch (Exception ex) when (ex is WebException || ex is UriFormatException)
                {
                    // No favicon there: the next scheme is tried.
                }
            }

            return null;
        }
    }
}
