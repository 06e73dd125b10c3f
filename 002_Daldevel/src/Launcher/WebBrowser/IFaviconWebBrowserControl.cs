/*
 * A browser control that raises FaviconUrlChanged with the new favicon URL as a string.
 */
using System;

namespace Daldevel.Launcher.WebBrowser
{
    public interface IFaviconWebBrowserControl
    {
        event EventHandler<string> FaviconUrlChanged;
    }
}
