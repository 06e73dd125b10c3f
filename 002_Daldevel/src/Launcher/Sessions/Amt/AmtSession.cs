/*
 * Runs a VNC session through a local AMT proxy. Initialization builds and starts the proxy, then
 * rewrites the session's host and port to the proxy before running the inherited VNC setup.
 */
using System;
using Daldevel.AMT;
using Daldevel.Launcher.Api;
using Daldevel.Launcher.Api.Serialization;
using Daldevel.Launcher.Managers;
using Daldevel.Launcher.Misc;
using Daldevel.Launcher.Sessions.FreeVnc;

namespace Daldevel.Launcher.Sessions.Amt
{
    [SessionType(SessionType.Amt, "Amt")]
    class AmtSession : FreeVncSession
    {
        public AmtProxy Proxy { get; private set; }
        private AmtConfiguration amtConfig;

        public AmtSession(AmtSettings amtSettings) : base(amtSettings)
        {

        }

        public void SetupProxy()
        {
            amtConfig = new AmtConfiguration(Settings.Hostname, Settings.Username, Settings.Password, false);
            Proxy = new AmtProxy(amtConfig);
            // A disconnection from the remote side stops the proxy.
            Proxy.OnDisconnection += (proxy) =>
            {
                Proxy.Stop();
            };
        }

        protected override Result InitializeCore()
        {
            // Each initialization builds a new configuration and proxy from the current settings.
            SetupProxy();

            try
            {
                Proxy.Start();
            }
            catch(Exception e)
            {
                LauncherApp.Current.Get<LogManager>().LogException(e);
                // If the proxy fails to start, the error is logged and the inherited
                // initialization never runs.
                return Result.FromError(MsgResources.ConnectionFailed, string.Format(MsgResources.UnableToConnectToHostX, Settings.Hostname));
            }

            // These values overwrite the stored settings, so the base session connects to the
            // local proxy. This must follow Proxy.Start, which supplies ProxyPort, and precede
            // base.InitializeCore.
            Settings.Hostname = "127.0.0.1";    // Not clean!
            Settings.Port = Proxy.ProxyPort;    // Not clean!

            return base.InitializeCore();
        }
    }
}
