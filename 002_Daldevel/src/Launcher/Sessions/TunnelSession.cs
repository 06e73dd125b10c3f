/*
 * Runs an SSH tunnel or port forward as a launcher session on top of a hosted SshTerminal created
 * on the main thread. InitializeCore copies the target host, credentials, optional private key,
 * optional SSH gateway and the port-forward list onto the terminal, then prepares it. ConnectCore
 * hooks the credential and fingerprint callbacks, starts the terminal on the main thread and
 * blocks until it connects or drops. DisconnectCore stops the terminal and waits for the drop only
 * when a live connection exists. It decides this from the private isConnected flag that
 * ConnectCore sets.
 */
using System;
using System.Linq;
using System.Threading;

using Daldevel.Launcher.Api;
using Daldevel.Launcher.Managers;
using Daldevel.Launcher.Misc;
using Daldevel.Protocols;

namespace Daldevel.Launcher.Sessions
{
    [SessionType(SessionType.Tunnel, "SSH Tunnel")]
    [SessionType(SessionType.PortForward, "SSH Port Forward")]
    public class TunnelSession : InternalSession
    {
        /// <summary>
        /// Assigned on the main thread in the constructor; ConnectCore, DisconnectCore and
        /// InitializeCore use it without a null check.
        /// </summary>
        public SshTerminal terminal;
        /// <summary>
        /// Set by the Connected handler during ConnectCore and read by DisconnectCore to decide
        /// whether to wait.
        /// </summary>
        private bool isConnected;

        /// <summary>
        /// Protected, so only derived session types construct it.
        /// </summary>
        protected TunnelSession(BaseSshSettings settings)
          : base(settings)
        {
            Settings = settings;

            LauncherApp.Current.Get<ThreadManager>().InvokeOnMainThread(() => { terminal = App.Current.MainWindow.CreateHosted<SshTerminal>(); });
        }

        ~TunnelSession()
        {
            // Null when the constructor failed to create the terminal.
            terminal?.Dispose();
            terminal = null;
        }

        public override SessionSettings SessionSettings => Settings;

        public BaseSshSettings Settings { get; }

        protected override Result ConnectCore()
        {
            ManualResetEvent mre = new ManualResetEvent(false);
            // Reset so that a previous connect cannot make this attempt look successful.
            isConnected = false;

            terminal.NeedPassword += TerminalOnNeedPassword;
            terminal.Connected += onConnected;
            terminal.Disconnected += onDisconnected;
            terminal.NeedUser += TerminalControl_NeedUser;
            terminal.SshServerAuthentication += TerminalControl_SshServerAuthentication;
            terminal.NeedKeyPassword += TerminalOnNeedKeyPassword;
            terminal.NeedJumpHostPassword += TerminalOnNeedJumpHostPassword;
            // The gateway key passphrase uses the same prompt handler as the main key passphrase.
            terminal.NeedJumpHostKeyPassword += TerminalOnNeedKeyPassword;

            // A Connect that fails at once returns false and raises no Disconnected.
            if (!LauncherApp.Current.Get<ThreadManager>().InvokeOnMainThread(() => terminal.Connect()))
            {
                mre.Set();
            }

            // Released by Connected, by Disconnected, or by the immediate-failure branch above;
            // there is no timeout.
            mre.WaitOne();

            terminal.Connected -= onConnected;
            terminal.Disconnected -= onDisconnected;

            void onConnected(object sender, EventArgs e)
            {
                isConnected = true;
                mre.Set();
            }

            void onDisconnected(object sender, EventArgs e) => mre.Set();

            if (!isConnected)
            {
                // A later drop and an immediate Connect failure are both reported through the
                // terminal's DisconnectionReason.
                return Result.FromError(MsgResources.ConnectionFailed, terminal.DisconnectionReason.CompletionCodeToErrorMessage(DisplayName));
            }

            return Result.Success;
        }

        protected override Result DisconnectCore()
        {
            ManualResetEvent mre = new ManualResetEvent(false);

            void onDisconnected(object sender, EventArgs e) => mre.Set();

            terminal.Disconnected += onDisconnected;
            // Subscribed before Disconnect so that an immediate Disconnected still releases the
            // wait; Disconnect is called on the calling thread here, not the main thread.
            terminal.Disconnect();

            // A tunnel the server has already dropped raises no second Disconnected.
            if (isConnected && terminal.State != ConnectionState.Disconnected)
            {
                mre.WaitOne();
            }

            terminal.Disconnected -= onDisconnected;

            return base.DisconnectCore();
        }

        protected override Result InitializeCore()
        {
            if (IsCanceled)
            {
                State = SessionState.Closed;
                return Result.FromError(null, null);
            }

            terminal.TcpKeepAlive = true;
            terminal.Verbose = true;
            terminal.LogToTerminal = true;
            terminal.User = Settings.Username;
            terminal.Password = SecretStringUtils.FromSecureString(Settings.Password);
            terminal.Host = Settings.Hostname;
            terminal.Port = Settings.Port;

            // Key data and passphrase are set only when a key type is configured; otherwise they
            // are not touched.
            if (Settings.PrivateKeyType != PrivateKeyType.None)
            {
                terminal.PublicKeyPassword = SecretStringUtils.FromSecureString(Settings.PrivateKeyPassphrase);
                terminal.PublicKeyData = SecureStringHelper.ToString(Settings.PrivateKeyData);
            }

            // The tunnel goes through the SSH gateway of the settings, as the terminal session does.
            if (Settings.UseOverSsh)
            {
                terminal.JumpHostName = Settings.HostOverSsh;
                terminal.JumpHostPort = Settings.PortOverSsh;
                terminal.JumpHostUser = Settings.UsernameOverSsh;
                terminal.JumpHostPassword = SecretStringUtils.FromSecureString(Settings.PasswordOverSsh);

                if (Settings.PrivateKeyTypeOverSsh != PrivateKeyType.None)
                {
                    terminal.JumpHostPublicKeyPassword = SecretStringUtils.FromSecureString(Settings.PrivateKeyPassphraseOverSsh);
                    terminal.JumpHostPublicKeyData = SecureStringHelper.ToString(Settings.PrivateKeyDataOverSsh);
                }
            }

            // Each forward goes into the array for its mode, and dynamic forwards carry only the
            // local source and port. With two Local forwards and one Dynamic forward, LocalTunnels
            // has 2 entries, DynamicTunnels has 1 and RemoteTunnels is empty. A null PortForwards
            // leaves all three arrays null.
            terminal.DynamicTunnels = Settings.PortForwards?.Where(pf => pf.Mode == PortForwardMode.Dynamic).Select(pf => new Tunnel(pf.Source, pf.SourcePort)).ToArray();
            terminal.LocalTunnels = Settings.PortForwards?.Where(pf => pf.Mode == PortForwardMode.Local).Select(pf => new Tunnel(pf.Source, pf.SourcePort, pf.Destination, pf.DestinationPort)).ToArray();
            terminal.RemoteTunnels = Settings.PortForwards?.Where(pf => pf.Mode == PortForwardMode.Remote).Select(pf => new Tunnel(pf.Source, pf.SourcePort, pf.Destination, pf.DestinationPort)).ToArray();

            // Runs last, after every connection property above has been assigned.
            terminal.InitializeVT100TerminalLauncher();

            return base.InitializeCore();
        }

        static private SshServerAuthenticationResponse TerminalControl_SshServerAuthentication(object sender, SshServerAuthenticationCode code, string fingerprint)
        {
            // Runs the fingerprint prompt on the main thread, and reading Result makes the
            // terminal's callback wait for the user's choice.
            var actionSheetResult = LauncherApp.Current.Get<ThreadManager>().InvokeOnMainThread(async () =>
            {
                return await LauncherApp.Current.Get<WindowsUIManager>().ShowSshServerAuthActionSheetAsync(fingerprint);
            });

            return actionSheetResult.Result;
        }
        
        private string TerminalControl_NeedUser(object sender)
        {
            return Settings.Username;
        }

        private SecretString TerminalOnNeedKeyPassword(object o)
        {
            var passwordResult = LauncherApp.Current.Get<ThreadManager>().InvokeOnMainThread(async () =>
            {   
                // Asks the user for the passphrase instead of reusing
                // Settings.PrivateKeyPassphrase, which InitializeCore already passed to the
                // terminal.
                return SecretStringUtils.FromSecureString(await LauncherApp.Current.Get<UIManager>().GetCustomPasswordAsync(UIResources.FrmPrivateKeyPassphrase_WizardTitle));
            });

            return passwordResult.Result;
        }

        private SecretString TerminalOnNeedJumpHostPassword(object o)
        {
            var passwordResult = LauncherApp.Current.Get<ThreadManager>().InvokeOnMainThread(async () =>
            {
                // Prompts for the gateway password each time the terminal asks, using the SSH
                // gateway title.
                return SecretStringUtils.FromSecureString(await LauncherApp.Current.Get<UIManager>().GetCustomPasswordAsync(UIResources.FrmSSHGatewayPassword_WizardTitle));
            });

            return passwordResult.Result;
        }

        /// <summary>
        /// The main password comes straight from the settings, with no prompt.
        /// </summary>
        private SecretString TerminalOnNeedPassword(object o) => SecretStringUtils.FromSecureString(Settings.Password);
    }
}
