/*
 * Places a browser control supplied by the caller in the view and ties the bar's buttons to it.
 * SetWebBrowserControl must run before any button is clicked, since every handler calls into that
 * control.
 */
using Daldevel.Launcher.WebBrowser;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

namespace Daldevel.Launcher.Views
{
    /// <summary>
    /// Hosts a web browser control under a bar with back, forward, refresh, home and the site's
    /// favicon.
    /// </summary>
    public partial class WebBrowserSessionView : UserControl
    {
        private IWebBrowserControl webBrowserControl;

        public WebBrowserSessionView()
        {
            InitializeComponent();
        }

        public void SetWebBrowserControl(IWebBrowserControl control)
        {
            webBrowserControl = control;
            browserHost.Content = control.Control;
            // Back and forward are updated only when a load ends, so before the first EndLoading
            // they keep their XAML state.
            control.EndLoading += (sender, e) => UpdateButtons();

            if (control is IFaviconWebBrowserControl faviconControl)
            {
                // A null url clears the icon; any other string must be an absolute URI for new Uri
                // to accept it.
                faviconControl.FaviconUrlChanged += (sender, url) =>
                    imgFavicon.Source = url == null ? null : new BitmapImage(new Uri(url));
            }
        }

        private void UpdateButtons()
        {
            butBack.IsEnabled = webBrowserControl.CanGoBack;
            butForward.IsEnabled = webBrowserControl.CanGoForward;
        }

        private void Back_Click(object sender, RoutedEventArgs e)
        {
            webBrowserControl.GoBack();
        }

        private void Forward_Click(object sender, RoutedEventArgs e)
        {
            webBrowserControl.GoForward();
        }

        private void Refresh_Click(object sender, RoutedEventArgs e)
        {
            webBrowserControl.Refresh();
        }

        private void Home_Click(object sender, RoutedEventArgs e)
        {
            // Home is read from the same control that is told to go there.
            webBrowserControl.GoHome(webBrowserControl.Home);
        }
    }
}
