/*
 * Contract for an embedded browser: navigation, history, loading events, clearing cookies and
 * settings, with its WPF element exposed as Control.
 */
using Daldevel.Launcher.Api;
using System;
using System.Windows;
using System.Threading.Tasks;

namespace Daldevel.Launcher.WebBrowser
{
    public interface IWebBrowserControl
    {
        event EventHandler EndLoading;
        event EventHandler IsLoading;

        bool CanGoBack { get; }
        bool CanGoForward { get; }
        FrameworkElement Control { get; }
        string Home { get; set; }
        /// <summary>
        /// Given as a TaskCompletionSource, so callers can await its Task to get the bool result.
        /// </summary>
        TaskCompletionSource<bool> IsInitialized { get; }
        string Uri { get; }

        void Cancel();
        void ClearCookies();
        void Dispose();
        void GoBack();
        void GoForward();
        void GoHome(string home);
        void Navigate(string url);
        void Stop();
        void Refresh();
        void SetSettings(WebBrowserSettings settings);
    }
}
