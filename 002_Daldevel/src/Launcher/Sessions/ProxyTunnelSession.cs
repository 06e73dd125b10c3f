/*
 * Runs a proxy tunnel as a launcher session. InitializeCore copies the settings' proxy, remote and
 * local endpoints and credentials onto a ProxyTunnel object and hooks its password and
 * server-fingerprint callbacks. ConnectCore starts the tunnel and blocks the calling thread until
 * the outcome is known. DisconnectCore and UninitializeCore stop the tunnel and unhook the
 * callbacks. The password callback answers from the stored settings, and the fingerprint callback
 * waits for the user on the main thread.
 */
using System;
using System.Threading;
using Daldevel.Launcher.Api;
using Daldevel.Launcher.Managers;
using Daldevel.Launcher.Misc;
using Daldevel.Protocols;

namespace Daldevel.Launcher.Sessions
{
    [SessionType(SessionType.ProxyTunnel)]
    public class ProxyTunnelSession : InternalSession
    {
        /// <summary>
        /// Created once in the constructor and reused for every connect and disconnect of this
        /// session.
        /// </summary>
        public Daldevel.Protocols.ProxyTunnel ProxyTunnel;

        public ProxyTunnelSession(ProxyTunnelSettings settings)
        : base(settings)
        {
            Settings = settings;
            ProxyTunnel = new Protocols.ProxyTunnel();
        }

        public override SessionSettings SessionSettings => Settings;

        public ProxyTunnelSettings Settings { get; }

        /// <summary>
        /// Blocks until the tunnel reports the result of the connect (Completed), or drops first.
        /// </summary>
        protected override Result ConnectCore()
        {
            // Stays FAIL unless Completed arrives, so a Disconnected that ends the wait first
            // becomes a connection failure.
            var code = CompletionCode.FAIL;
            var mre = new ManualResetEvent(false);

            void onCompleted(object sender, CompletionCode completionCode)
            {
                code = completionCode;
                mre.Set();
            }

            void onDisconnected(object sender, EventArgs e) => mre.Set();

            // Subscribed before Connect so that an event raised as soon as the tunnel starts still
            // releases the wait.
            ProxyTunnel.Completed += onCompleted;
            ProxyTunnel.Disconnected += onDisconnected;

            // A Connect that fails at once returns its code and raises no event.
            var result = ProxyTunnel.Connect();
            if (result == CompletionCode.SUCCESS)
            {
                // There is no timeout: the thread stays here until the tunnel raises Completed or
                // Disconnected.
                mre.WaitOne();
                result = code;
            }

            ProxyTunnel.Completed -= onCompleted;
            ProxyTunnel.Disconnected -= onDisconnected;

            if (result != CompletionCode.SUCCESS)
            {
                return Result.FromError(MsgResources.ConnectionFailed, result.CompletionCodeToErrorMessage(DisplayName));
            }

            // The base connect runs only after the tunnel reported SUCCESS.
            return base.ConnectCore();
        }

        protected override Result DisconnectCore()
        {
            ProxyTunnel.Disconnect();
            return base.DisconnectCore();
        }

        protected override Result InitializeCore()
        {
            if (IsCanceled)
            {
                State = SessionState.Closed;
                return Result.FromError(null, null);
            }

            ProxyTunnel.ProxyHost = Settings.Hostname;
            ProxyTunnel.ProxyPort = Settings.ProxyPort;
            ProxyTunnel.ProxyType = Settings.ProxyTunnelType.ConvertProxyType();
            ProxyTunnel.ProxyUser = Settings.Username;
            ProxyTunnel.ProxyPassword = SecretStringUtils.FromSecureString(Settings.Password);
            ProxyTunnel.Host = Settings.RemoteHost;
            ProxyTunnel.Port = Settings.Port;
            ProxyTunnel.LocalHost = Settings.LocalHost;
            ProxyTunnel.LocalPort = Settings.LocalPort;
            // Removing first keeps a single subscription when InitializeCore runs again; removing
            // a handler that is not attached does nothing.
            ProxyTunnel.NeedProxyPassword -= OnNeedProxyPassword;
            ProxyTunnel.NeedProxyPassword += OnNeedProxyPassword;
            ProxyTunnel.SshServerAuthentication -= OnSshServerAuthentication;
            ProxyTunnel.SshServerAuthentication += OnSshServerAuthentication;

            return base.InitializeCore();
        }

        protected override Result UninitializeCore()
        {
            ProxyTunnel.NeedProxyPassword -= OnNeedProxyPassword;
            ProxyTunnel.SshServerAuthentication -= OnSshServerAuthentication;
            return base.UninitializeCore();
        }

        static private SshServerAuthenticationResponse OnSshServerAuthentication(object sender, SshServerAuthenticationCode code, string fingerprint)
        {
            // The fingerprint prompt runs on the main thread, and reading Result makes the
            // tunnel's callback wait for the user's choice.
            var actionSheetResult = LauncherApp.Current.Get<ThreadManager>().InvokeOnMainThread(async () =>
            {
                return await LauncherApp.Current.Get<WindowsUIManager>().ShowSshServerAuthActionSheetAsync(fingerprint);
            });

            return actionSheetResult.Result;
        }

        private SecretString OnNeedProxyPassword(object sender)
        {
            // Answers with the stored password again instead of asking the user.
            return SecretStringUtils.FromSecureString(Settings.Password);
        }

    }
}
