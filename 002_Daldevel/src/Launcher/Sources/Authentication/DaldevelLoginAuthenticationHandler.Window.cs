/*
 * Runs a device-code login. It requests a code, opens the verification page in the browser, polls
 * for the token in the background, and shows a modal loading window. When that window closes with
 * true, it returns the polled credentials; otherwise it marks the login cancelled and returns
 * null.
 */
using Daldevel.Launcher.Managers;
using System;
using System.Diagnostics;
using System.Net.Http;
using System.Threading.Tasks;

namespace Daldevel.Launcher.Sources.Authentication
{
    public static partial class DaldevelLoginAuthenticationHandler
    {
        public static DaldevelLoginCredentials Login(DaldevelLoginAuthenticationParameters authParams)
        {
            HttpClient httpClient = new HttpClient();
            DeviceAuthenticationResult content = RequestDeviceCode(httpClient, authParams);

            // Without a device code, neither the browser nor the window is opened.
            if (content == null)
            {
                return null;
            }

            // Only an absolute http or https address is handed to the shell to open.
            if (Uri.TryCreate(content.VerificationURI, UriKind.Absolute, out Uri verificationUri)
                && (verificationUri.Scheme == Uri.UriSchemeHttps || verificationUri.Scheme == Uri.UriSchemeHttp))
            {
                Process.Start(verificationUri.AbsoluteUri);
            }

            Task<DaldevelLoginCredentials> polling = PollTokenAsync(httpClient, authParams, content);

            bool? dialogResult = LauncherApp.Current.Get<WindowsUIManager>().ShowAuthenticationLoadingWindow();

            if (dialogResult == true)
            {
                // Blocks until the polling task ends.
                return polling.Result;
            }
            else
            {
                AuthenticationCancelled = true;
            }

            return null;
        }
    }
}
