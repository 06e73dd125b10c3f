/*
 * Maps a browser choice to an embedded control, reporting through the return value whether that
 * choice is supported.
 */
using Daldevel.Launcher.Api;
using Daldevel.Launcher.Sessions.WebBrowser;

namespace Daldevel.Launcher.WebBrowser
{
    public static class WebBrowserFactory
    {
        public static bool TryCreateControl(WebBrowserApplication type, out IWebBrowserControl control)
        {
            switch (type)
            {
                // All five values, the external ones included, get the same
                // InternetExplorerWebBrowser control.
                case WebBrowserApplication.Default:
                case WebBrowserApplication.AutoEmbedded:
                case WebBrowserApplication.AutoExternal:
                case WebBrowserApplication.InternetExplorer:
                case WebBrowserApplication.InternetExplorerExternal:
                    control = new InternetExplorerWebBrowser();
                    return true;
                default:
                    // Any other value yields false with a null control, so callers must check the
                    // result before using it.
                    control = null;
                    return false;
            }
        }
    }
}
