using System;
using System.Windows.Controls;
using Daldevel.Launcher.Api;
using Daldevel.Protocols;

namespace Daldevel.Launcher.Views
{
    /// <summary>
    /// Shows which local port a proxy tunnel session forwards to which host through which proxy,
    /// and the state of the tunnel.
    /// </summary>
    public partial class ProxyTunnelSessionView : UserControl
    {
        private ProxyTunnel tunnel;
        private ProxyTunnelSettings settings;

        public ProxyTunnelSessionView()
        {
            InitializeComponent();
        }

        public void SetViewModel(ProxyTunnel tunnel, ProxyTunnelSettings settings)
        {
            this.tunnel = tunnel;
            this.settings = settings;

            txtRemote.Text = $"Forwarded to: {settings.RemoteHost}:{settings.Port}";
            txtProxy.Text = $"Through the proxy: {settings.Hostname}:{settings.ProxyPort}";

            // The tunnel raises these on its own threads, so the text is set through the
            // dispatcher.
            tunnel.Completed += (sender, code) => Dispatcher.BeginInvoke(new Action(ShowState));
            tunnel.Disconnected += (sender, e) => Dispatcher.BeginInvoke(new Action(ShowState));
            ShowState();
        }

        private void ShowState()
        {
            // Once connected, LocalPort is the port actually bound, which may differ from the one
            // asked for.
            var localPort = tunnel.ConnectionState == ProxyTunnel.State.Connected ? tunnel.LocalPort : settings.LocalPort;
            txtLocal.Text = $"Local: {settings.LocalHost}:{localPort}";
            txtState.Text = $"State: {tunnel.ConnectionState}";
        }
    }
}
