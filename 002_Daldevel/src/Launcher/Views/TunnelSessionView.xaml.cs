using System;
using System.Windows.Controls;
using Daldevel.Launcher.Api;
using Daldevel.Protocols;

namespace Daldevel.Launcher.Views
{
    /// <summary>
    /// Shows what an SSH tunnel or port forward session forwards through which server, and the
    /// state of its connection.
    /// </summary>
    public partial class TunnelSessionView : UserControl
    {
        private SshTerminal terminal;

        public TunnelSessionView()
        {
            InitializeComponent();
        }

        public void SetViewModel(SshTerminal terminal, BaseSshSettings settings)
        {
            this.terminal = terminal;

            txtServer.Text = $"SSH server: {settings.Hostname}:{settings.Port}";
            lstPortForwards.ItemsSource = settings.PortForwards;

            // The terminal raises these off the main thread too, so the text is set through the
            // dispatcher.
            terminal.Connected += (sender, e) => Dispatcher.BeginInvoke(new Action(ShowState));
            terminal.Disconnected += (sender, e) => Dispatcher.BeginInvoke(new Action(ShowState));
            ShowState();
        }

        private void ShowState()
        {
            txtState.Text = $"State: {terminal.State}";
        }
    }
}
