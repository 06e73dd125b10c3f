/*
 * Runs an SSH or Telnet session inside a WinForms terminal control hosted by ControlHost, driving
 * it through the InternalSession steps. InitializeCore builds the control on the main thread and
 * copies the credential, proxy, jump host, key, X11 and tunnel settings into it. ConnectCore wires
 * the control's events, starts the connection on the main thread and blocks until it succeeds or
 * fails; StartCore then focuses and enables the control. After a successful connect, a
 * BackgroundWorker sends the after-connect macros. DisconnectCore cancels that worker and sends
 * the before-disconnect macros before it disconnects.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using Daldevel.Launcher.Api;
using Daldevel.Launcher.Managers;
using Daldevel.Protocols;

namespace Daldevel.Launcher.Sessions
{
    /// <summary>
    /// Both the SSH and Telnet types map to this class; InitializeCore creates a TelnetTerminal
    /// only for Telnet and an SshTerminal for every other type.
    /// </summary>
    [SessionType(SessionType.SSH, "SSH"), SessionType(SessionType.Telnet)]
    public class TerminalSession : InternalSession, IHostedSession
    {
        public int ContainerHeight { get; set; }
        public int ContainerWidth { get; set; }

        public System.Windows.Forms.Integration.WindowsFormsHost ControlHost { get; set; }

        public override SessionSettings SessionSettings
        {
            get { return this.Settings; }
        }
        
        public new TerminalSettings Settings { get; }

        /// <summary>
        /// Created in InitializeCore, so it is null until the session has been initialized;
        /// FocusTerminal checks for that.
        /// </summary>
        private VT100Terminal control;
        /// <summary>
        /// Sends the after-connect macros. A new worker is created on each successful connect, and
        /// BeforeDisconnectedMacros cancels it.
        /// </summary>
        private BackgroundWorker afterConnectWorker;

        protected TerminalSession(TerminalSettings settings) : base(settings)
        {
            this.Settings = settings;
        }

        /// <summary>
        /// Does nothing before InitializeCore has created the control; otherwise focus moves on the
        /// main thread, which owns the WinForms control.
        /// </summary>
        public void FocusTerminal()
        {
            if (control != null)
            {
                LauncherApp.Current.Get<ThreadManager>().InvokeOnMainThread(() =>
                {
                    this.control.Focus();
                });
            }
        }

        /// <summary>
        /// Turns the control's event-driven connect into a blocking call. The connected flag and
        /// mre are shared with the two handlers, and only onConnected sets the flag, so after the
        /// wait the flag alone tells success from failure.
        /// </summary>
        protected override Misc.Result ConnectCore()
        {
            var connected = false;
            var mre = new ManualResetEvent(false);

            EventHandler onConnected = (sender, e) =>
            {
                connected = true;
                mre.Set();
            };
            EventHandler onDisconnected = (sender, e) =>
            {
                mre.Set();
            };

            // The log and prompt handlers stay attached after this method returns, so the control
            // can log and ask for credentials for the rest of the session.
            control.Log += TerminalControl_Log;
            control.LogOverwrite += TerminalControl_LogOverwrite;

            
            // Prompts for the user, passwords, key passphrases and the server host key are
            // answered by the handlers further down; Connected and Disconnected get the one-shot
            // handlers for this call.
            if (control is IVT100Terminal terminal)
            {
                terminal.NeedPassword += this.TerminalOnNeedPassword;
                terminal.Connected += onConnected;
                terminal.Disconnected += onDisconnected;
                terminal.NeedUser += TerminalControl_NeedUser;
                terminal.SshServerAuthentication += TerminalControl_SshServerAuthentication;
                terminal.NeedJumpHostKeyPassword += SshTerminalOnNeedKeyPassword;
                terminal.NeedJumpHostPassword += SshTerminalOnNeedJumpHostPassword;
                terminal.NeedKeyPassword += SshTerminalOnNeedKeyPassword;
            }
            
            LauncherApp.Current.Get<ThreadManager>().InvokeOnMainThread(() =>
            {
                // A Connect that fails at once returns false and raises no Disconnected.
                if (!(this.control as ITerminalControl).Connect())
                    mre.Set();
            });

            // There is no timeout. This returns only once one of the two handlers, or a Connect
            // that failed at once, has signalled.
            mre.WaitOne();

            // On success the macro worker starts in the background, so this method returns without
            // waiting for the macros. The one-shot handlers are then removed so that a later
            // disconnect no longer touches this call's event.
            if (this.control is ITerminalControl t)
            {
                if (connected)
                {
                    // Cancellation support lets BeforeDisconnectedMacros stop the macro loop
                    // between macros.
                    afterConnectWorker = new BackgroundWorker();
                    afterConnectWorker.WorkerSupportsCancellation = true;
                    afterConnectWorker.DoWork += AfterConnectWorkerOnDoWork;
                    afterConnectWorker.RunWorkerAsync();
                }
                t.Connected -= onConnected;
                t.Disconnected -= onDisconnected;
            }
            
            // The error text is built from the control's DisconnectionReason together with
            // DisplayName.
            if (!connected)
                return Misc.Result.FromError(MsgResources.ConnectionFailed, DaldevelProtocolsHelper.CompletionCodeToErrorMessage(control.DisconnectionReason, DisplayName));

            return Misc.Result.Success;
        }

        /// <summary>
        /// The macros run first, on the calling thread, while the connection is still open; only
        /// then is Disconnect queued on the main thread. The result is the base success whatever
        /// the control does.
        /// </summary>
        protected override Misc.Result DisconnectCore()
        {
            this.BeforeDisconnectedMacros();
            
            LauncherApp.Current.Get<ThreadManager>().InvokeOnMainThread(() =>
            {
                (this.control as ITerminalControl)?.Disconnect();
            });
            return base.DisconnectCore();
        }
        
        /// <summary>
        /// Asks the user for the jump host password on the main thread and holds the calling thread
        /// on Result until the dialog returns, then converts the SecureString into the control's
        /// SecretString.
        /// </summary>
        private static SecretString SshTerminalOnNeedJumpHostPassword(object o)
        {
            return LauncherApp.Current.Get<ThreadManager>().InvokeOnMainThread(async () =>
            {
                var pass = await LauncherApp.Current.Get<UIManager>().GetCustomPasswordAsync(UIResources.FrmSSHGatewayPassword_WizardTitle);
                return pass.FromSecureString();
            }).Result;
        }
        
        /// <summary>
        /// Serves both NeedKeyPassword and NeedJumpHostKeyPassword, so both prompts show the
        /// private key passphrase title.
        /// </summary>
        private static SecretString SshTerminalOnNeedKeyPassword(object o)
        {
            return LauncherApp.Current.Get<ThreadManager>().InvokeOnMainThread(async () =>
            {
                var pass = await LauncherApp.Current.Get<UIManager>().GetCustomPasswordAsync(UIResources.FrmPrivateKeyPassphrase_WizardTitle);
                return pass.FromSecureString();
            }).Result;
        }
        
        /// <summary>
        /// Runs on the worker thread, and only for SSH settings with an SshTerminal, so Telnet
        /// sessions send no macros. Cancellation is checked before each macro, so a macro already
        /// sent still gets its newline and its delay. With three macros the loop sleeps three
        /// times, including after the last one.
        /// </summary>
        private void AfterConnectWorkerOnDoWork(object o, DoWorkEventArgs doWorkEventArgs)
        {
            if (this.Settings is BaseSshSettings baseSshSettings
                && this.control is SshTerminal terminal)
            {
                foreach (var macro in baseSshSettings.AfterConnectMacros)
                {
                    if(afterConnectWorker.CancellationPending)
                        return;
                    
                    terminal.Send(macro);

                    if (baseSshSettings.AfterConnectMacroEnterAfterCommand)
                        terminal.Send("\n");

                    Thread.Sleep(baseSshSettings.AfterConnectMacroDelay);
                }
            }
        }

        /// <summary>
        /// CancelAsync only requests a stop, so the worker may still finish its current macro while
        /// these run. This loop has no cancellation check and sends every before-disconnect macro,
        /// each followed by its delay.
        /// </summary>
        private void BeforeDisconnectedMacros()
        {
            afterConnectWorker?.CancelAsync();

            if (this.Settings is BaseSshSettings baseSshSettings
                && this.control is SshTerminal terminal)
            {
                foreach (var macro in baseSshSettings.BeforeDisconnectMacros)
                {
                    terminal.Send(macro);

                    if (baseSshSettings.BeforeDisconnectMacroEnterAfterCommand)
                        terminal.Send("\n");

                    Thread.Sleep(baseSshSettings.BeforeDisconnectMacroDelay);
                }
            }
        }

        /// <summary>
        /// A session canceled before opening ends here. State is briefly Closed, then Initialize
        /// turns the failed Result into InitializationFailed and OpenCore stops before Connect, so
        /// listeners see Closed followed by InitializationFailed.
        /// </summary>
        protected override Misc.Result InitializeCore()
        {
            if (IsCanceled)
            {
                this.State = SessionState.Closed;
                return Misc.Result.FromError(null, null);
            }

            // The control is built and attached to ControlHost on the main thread, so ControlHost
            // must already be set. The control stays disabled until StartCore enables it after a
            // successful connect.
            LauncherApp.Current.Get<ThreadManager>().InvokeOnMainThread(() =>
            {
                if (this.Settings.SessionType == SessionType.Telnet)
                {
                    this.control = App.Current.MainWindow.CreateHosted<TelnetTerminal>();
                }
                else
                {
                    this.control = App.Current.MainWindow.CreateHosted<SshTerminal>();
                }

                this.ControlHost.Child = this.control;
                this.control.Enabled = false;
            });

            if (this.control is ITerminalControl terminal)
            {
                // TCP keep-alive is always on. Host, port and credentials come straight from the
                // settings, and the password is converted from its SecureString.
                terminal.TcpKeepAlive = true;

                control.Verbose = this.Settings.Verbose;
                terminal.User = this.Settings.Username;
                terminal.Password = this.Settings.Password.FromSecureString();
                terminal.Host = this.Settings.Hostname;
                terminal.Port = this.Settings.Port;
            }

            if (this.control is VT100Terminal vt100Terminal)
            {
                // Proxy settings are copied only when a proxy type is chosen; the enum values go
                // to the control as ints.
                if (this.Settings.ProxyType != TerminalProxyType.None)
                {
                    vt100Terminal.ProxyType = (int)this.Settings.ProxyType;
                    vt100Terminal.ProxyConnectCommand = this.Settings.ProxyConnectCommand;
                    vt100Terminal.ProxyDnsLookup = (int)this.Settings.ProxyDnsLookup;
                    vt100Terminal.ProxyExclusion = this.Settings.ProxyExclusion;
                    vt100Terminal.ProxyHost = this.Settings.ProxyHost;
                    vt100Terminal.ProxyIncludeLocal = this.Settings.ProxyIncludeLocal;
                    vt100Terminal.ProxyPassword = this.Settings.ProxyPassword.FromSecureString();
                    vt100Terminal.ProxyPort = this.Settings.ProxyPort;
                    vt100Terminal.ProxyUser = this.Settings.ProxyUsername;
                }

                if (this.Settings is BaseSshSettings baseSshSettings)
                {
                    // Jump host credentials are copied only when tunnelling over SSH, and the jump
                    // host key only when its key type is not None.
                    if (baseSshSettings.UseOverSsh)
                    {
                        vt100Terminal.JumpHostName = baseSshSettings.HostOverSsh;
                        vt100Terminal.JumpHostPort = baseSshSettings.PortOverSsh;
                        vt100Terminal.JumpHostUser = baseSshSettings.UsernameOverSsh;
                        vt100Terminal.JumpHostPassword = baseSshSettings.PasswordOverSsh.FromSecureString();

                        if (baseSshSettings.PrivateKeyTypeOverSsh != PrivateKeyType.None)
                        {
                            vt100Terminal.JumpHostPublicKeyPassword = baseSshSettings.PrivateKeyPassphraseOverSsh.FromSecureString();
                            vt100Terminal.JumpHostPublicKeyData = SecureStringHelper.ToString(baseSshSettings.PrivateKeyDataOverSsh);
                        }
                    }

                    // The key data goes from a SecureString into a plain string for the control.
                    if (baseSshSettings.PrivateKeyType != PrivateKeyType.None)
                    {
                        vt100Terminal.PublicKeyPassword = baseSshSettings.PrivateKeyPassphrase.FromSecureString();
                        vt100Terminal.PublicKeyData = SecureStringHelper.ToString(baseSshSettings.PrivateKeyData);
                    }

                    if (baseSshSettings.X11Forwarding)
                    {
                        vt100Terminal.X11Forward = baseSshSettings.X11Forwarding;
                        vt100Terminal.X11AuthFile = baseSshSettings.X11AuthorityFile;
                        vt100Terminal.X11Display = baseSshSettings.X11Display;
                        // The Mit protocol maps to X11AuthType.Mit, and any other protocol maps to
                        // Xauth.
                        vt100Terminal.X11AuthType = baseSshSettings.X11Protocol == X11AuthenticationProtocol.Mit ? X11AuthType.Mit : X11AuthType.Xauth;
                    }

                    // PortForwards is split by mode into three arrays, and dynamic tunnels carry
                    // only the source and its port. A null PortForwards leaves all three
                    // properties null rather than empty.
                    vt100Terminal.DynamicTunnels = baseSshSettings.PortForwards?.Where(pf => pf.Mode == PortForwardMode.Dynamic).Select(pf => new Tunnel(pf.Source, pf.SourcePort)).ToArray();
                    vt100Terminal.LocalTunnels = baseSshSettings.PortForwards?.Where(pf => pf.Mode == PortForwardMode.Local).Select(pf => new Tunnel(pf.Source, pf.SourcePort, pf.Destination, pf.DestinationPort)).ToArray();
                    vt100Terminal.RemoteTunnels = baseSshSettings.PortForwards?.Where(pf => pf.Mode == PortForwardMode.Remote).Select(pf => new Tunnel(pf.Source, pf.SourcePort, pf.Destination, pf.DestinationPort)).ToArray();
                }
            }
            return base.InitializeCore();
        }

        /// <summary>
        /// Reached within OpenCore only after Connect has succeeded; it focuses the control and
        /// then enables it on the main thread.
        /// </summary>
        protected override Misc.Result StartCore()
        {
            FocusTerminal();
            LauncherApp.Current.Get<ThreadManager>().InvokeOnMainThread(() => this.control.Enabled = true);
            return Misc.Result.Success;
        }

        /// <summary>
        /// Debug lines go to LogDebug, with null turned into empty text; any other type is logged
        /// with its enum name in brackets ahead of the message.
        /// </summary>
        private static void TerminalControl_Log(object sender, LogType type, string message)
        {
            if (type == LogType.LOG_TYPE_DEBUG)
                LauncherApp.Current.Get<LogManager>().LogDebug(message ?? "");
            else
                LauncherApp.Current.Get<LogManager>().LogMessage($"[{type}] {message}");
        }
        
        /// <summary>
        /// Always answers Append.
        /// </summary>
        private static LogOverwriteResponse TerminalControl_LogOverwrite(object sender)
        {
            return LogOverwriteResponse.Append;
        }
        /// <summary>
        /// Both the user and password prompts are answered straight from the settings, without
        /// asking the user.
        /// </summary>
        private string TerminalControl_NeedUser(object sender)
        {
            return this.Settings.Username;
        }
        
        private SecretString TerminalOnNeedPassword(object o)
        {
            return this.Settings.Password.FromSecureString();
        }

        /// <summary>
        /// Shows the host key fingerprint to the user on the main thread and holds the calling
        /// thread until the chosen response comes back.
        /// </summary>
        private static SshServerAuthenticationResponse TerminalControl_SshServerAuthentication(object sender, SshServerAuthenticationCode code, string fingerprint)
        {
            return LauncherApp.Current.Get<ThreadManager>().InvokeOnMainThread(async () =>
            {
                return await LauncherApp.Current.Get<WindowsUIManager>().ShowSshServerAuthActionSheetAsync(fingerprint);
            }).Result;
        }
    }
}
