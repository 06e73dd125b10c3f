/*
 * Shows a web page as a session through an IWebBrowserControl, which must be assigned from outside
 * before the session opens. InitializeCore normalizes the URL and passes the settings to the
 * control; for Basic authentication it also rewrites Settings.Url with the credentials. StartCore
 * navigates once the control reports that it is ready, and DisconnectCore clears cookies and stops
 * loading.
 */
using System;
using Daldevel.Launcher.Api;
using Daldevel.Launcher.Managers;
using Daldevel.Launcher.Misc;
using Daldevel.Launcher.WebBrowser;

namespace Daldevel.Launcher.Sessions
{
    [SessionType(SessionType.WebBrowser)]
    public class WebBrowserSession : InternalSession
    {
        public IWebBrowserControl Control { get; set; }

        public override SessionSettings SessionSettings
        {
            get { return this.Settings; }
        }
        
        public new WebBrowserSettings Settings { get; private set; }

        public WebBrowserSession(WebBrowserSettings settings) : base(settings)
        {
            this.Settings = settings;
        }

        protected override Result DisconnectCore()
        {
            if (this.Control == null)
                return base.DisconnectCore();

            this.Control.ClearCookies();
            this.Control.Stop();
            return base.DisconnectCore();
        }

        protected override Result InitializeCore()
        {
            // Without a Control, initialization fails with a message that names the configured
            // browser application.
            if (Control == null)
                return Result.FromError(MsgResources.InitializationFailed, string.Format(MsgResources.UnableToExecuteTheWebBrowserX, this.Settings.WebBrowserApplication));

            if (this.Settings.Url?.StartsWith("http") != true)
                this.Settings.Url = "http://" + this.Settings.Url;

            // Home is set before the credentials are inserted, so it holds the URL without them,
            // while Settings.Url itself is rewritten further down.
            Control.Home = this.Settings.Url;
            // The settings reach the browser control, a WinForms control, on the main thread.
            LauncherApp.Current.Get<ThreadManager>().InvokeOnMainThread(() => Control.SetSettings(this.Settings));

            if (this.Settings.AuthenticationMode == WebBrowserAuthenticationMode.Basic)
                Settings.Url = InsertBasicAuthentication(Settings.Url, Settings.Username, Settings.Domain, Settings.Password, Settings.UrlEncoreCredential);

            return base.InitializeCore();
        }

        protected override Result StartCore()
        {
            // Navigation waits on IsInitialized without blocking StartCore, which reports success
            // at once; if the task yields false, no navigation happens.
            LauncherApp.Current.Get<ThreadManager>().InvokeOnMainThread(async () =>
            {
                if (await Control.IsInitialized.Task)
                    this.Control.Navigate(this.Settings.Url);
            });

            return base.StartCore();
        }

        private static string InsertBasicAuthentication(string url, string userName, string domain, System.Security.SecureString password, bool urlEncode)
        {
            if (string.IsNullOrEmpty(userName) || password == null || password.Length == 0)
                return url;

            if (!Uri.TryCreate(url, UriKind.Absolute, out var uri))
            {
                LauncherApp.Current.Get<UIManager>().ShowMessageAsync(MsgResources.UnableToAddBasicAuthenticationToUrlTheUrlIsInvalid, UIResources.lblError);
                return url;
            }

            string tUrl;
            if (urlEncode || !string.IsNullOrEmpty(domain))
            {
                if (!string.IsNullOrEmpty(domain))
                    userName = $@"{domain}\{userName}";

                tUrl = System.String.Format(@"{0}://{1}:{2}@{3}", uri.Scheme, System.Web.HttpUtility.UrlEncode(userName), System.Web.HttpUtility.UrlEncode(Api.SecureStringHelper.ToString(password)), uri.Host);
            }
            else
            {
                tUrl = System.String.Format(@"{0}://{1}:{2}@{3}", uri.Scheme, userName, Api.SecureStringHelper.ToString(password), uri.Host);
            }

            if (!uri.IsDefaultPort)
                tUrl += $":{uri.Port}";

            tUrl += uri.PathAndQuery;

            return tUrl;
        }
    }
}
