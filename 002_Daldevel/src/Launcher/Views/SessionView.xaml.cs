/*
 * Builds the visual content for one session by testing the session's type in a fixed order and
 * returning the matching view. The order is rendered, hosted WinForms, web browser, TFTP, tunnel,
 * proxy tunnel, and finally any protocol session. Several branches also hand the created control
 * or renderer back to the session, so the session and its view are linked both ways. If no case
 * matches, Content becomes null.
 */
using Daldevel.Launcher.Sessions;
using Daldevel.Launcher.Sessions.FreeRdp;
using Daldevel.Launcher.WebBrowser;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms.Integration;

namespace Daldevel.Launcher.Views
{
    public partial class SessionView : UserControl
    {
        public SessionView(Session session)
        {
            InitializeComponent();
            Content = CreateControl(session);
        }

        private FrameworkElement CreateControl(Session session)
        {
            // The type checks run in sequence, so a session that matches an earlier case never
            // reaches a later one.
            if (session is IRenderedSession renderedSession)
            {
                var view = new RenderedSessionView()
                {
                    Session = renderedSession
                };

                renderedSession.Renderer = view.Renderer;
                // The session also takes the size of the tab that shows it; the tab is laid out
                // when it is added, before the session initializes.
                if (session is FreeRdpSession rdpSession)
                {
                    view.SizeChanged += (sender, e) =>
                    {
                        // The new size is truncated to whole pixels, so a width of 800.6 becomes
                        // 800.
                        rdpSession.ContainerWidth = (int)e.NewSize.Width;
                        rdpSession.ContainerHeight = (int)e.NewSize.Height;
                    };
                }
                return view;
            }

            if (session is IHostedSession hostedSession)
            {
                var host = new WindowsFormsHost();

                bool hasFocused = false;

                // After the first focus event, each time the host gets focus it passes focus on to
                // the hosted WinForms child. This is queued at ContextIdle priority so that it
                // runs after pending layout and input work.
                host.GotFocus += (object sender, RoutedEventArgs e) =>
                {
                    if (!hasFocused)
                    {
                        // Ignore the initial focus, which should not be forwarded to the hosted control
                        hasFocused = true;
                        return;
                    }

                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        host.Child.Focus();
                    }, System.Windows.Threading.DispatcherPriority.ContextIdle);
                };

                hostedSession.ControlHost = host;

                return host;
            }

            if (session is WebBrowserSession webBrowserSession)
            {
                // If no control can be created for the configured browser, the session's Control
                // is cleared. Control then falls through to the remaining checks, so the session
                // can still be shown as a protocol session or end with no content.
                if (WebBrowserFactory.TryCreateControl(webBrowserSession.Settings.WebBrowserApplication, out IWebBrowserControl webBrowserControl))
                {
                    webBrowserSession.Control = webBrowserControl;

                    var view = new WebBrowserSessionView();
                    view.SetWebBrowserControl(webBrowserSession.Control);

                    return view;
                }

                webBrowserSession.Control = null;
            }

            if (session is TftpSession tftpSession)
            {
                var view = new TftpSessionView();
                view.SetTftpControl(tftpSession);
                return view;
            }

            if (session is TunnelSession tunnelSession)
            {
                var view = new TunnelSessionView();
                view.SetViewModel(tunnelSession.terminal, tunnelSession.Settings);
                return view;
            }

            if (session is ProxyTunnelSession proxyTunnelSession)
            {
                var view = new ProxyTunnelSessionView();
                view.SetViewModel(proxyTunnelSession.ProxyTunnel, proxyTunnelSession.Settings);
                return view;
            }

            if (session is IProtocolSession protocolSession)
            {
                // The protocol session creates its own control, and the view shows whatever the
                // session exposes afterwards.
                protocolSession.CreateControl();
                return protocolSession.Control;
            }

            return null;
        }
    }
}
