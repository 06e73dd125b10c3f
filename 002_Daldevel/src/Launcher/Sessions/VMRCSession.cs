/*
 * Opens a VMware remote console session: it asks the host for a WebMKS ticket for the virtual
 * machine, starts a local proxy with that ticket, and points the inherited settings at the proxy
 * before the base initialization runs. Closing disposes the proxy.
 */
using System;
using Daldevel.Launcher.Api;
using Daldevel.Launcher.Managers;
using Daldevel.Launcher.Misc;
using Daldevel.Launcher.Sessions.FreeVnc;

namespace Daldevel.Launcher.Sessions
{
    [SessionType(SessionType.VMRC, "VMWare Remote Console")]
    public class VMRCSession : FreeVncSession
    {
        private VMWareClient client;
        private VMRCProxy proxy;

        public VMRCSession(VncSettings settings)
            : base(settings)
        { }

        public override Result Close()
        {
            return base.Close();
        }

        protected override Result InitializeCore()
        {
            // The session must be built with VmrcSettings, since this cast yields null for any
            // other settings type.
            VmrcSettings settings = this.Settings as VmrcSettings;

            client = new VMWareClient(settings.Hostname, settings.Username, SecureStringHelper.ToString(settings.Password));

            VimApi.VirtualMachineTicket service = null;

            // Both the ticket request and the proxy start log the exception and report the same
            // connection error naming the host.
            try
            {
                service = client.AcquireWebMksTicket(settings.VmId);
            }
            catch (Exception e)
            {
                LauncherApp.Current.Get<LogManager>().LogException(e);
                return Result.FromError(MsgResources.ConnectionFailed, string.Format(MsgResources.UnableToConnectToHostX, settings.Hostname));
            }
            
            proxy = new VMRCProxy(service.host, service.ticket);

            try
            {
                proxy.Start();
            }
            catch (Exception e)
            {
                LauncherApp.Current.Get<LogManager>().LogException(e);
                return Result.FromError(MsgResources.ConnectionFailed, string.Format(MsgResources.UnableToConnectToHostX, settings.Hostname));
            }
            
            // This runs after Start so that the proxy's port is known, and the base session then
            // connects locally.
            this.Settings.Hostname = "127.0.0.1";
            this.Settings.Port = proxy.Port;

            return base.InitializeCore();
        }

        protected override Result ConnectCore()
        {
            return base.ConnectCore();
        }

        protected override Result StopCore()
        {
            return base.StopCore();
        }

        protected override Result CloseCore()
        {
            // The proxy is still null if initialization failed before it was created.
            proxy?.Dispose();

            return base.CloseCore();
        }
    }
}
