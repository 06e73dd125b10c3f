using System;
using Daldevel.Launcher.Api;
using Daldevel.Launcher.Managers;
using Daldevel.Launcher.Sessions;
using Daldevel.Launcher.Sessions.Amt;
using Daldevel.Launcher.Sessions.FreeArd;
using Daldevel.Launcher.Sessions.FreeRdp;
using Daldevel.Launcher.Sessions.FreeVnc;
using Daldevel.Launcher.Sessions.Wayk;
using Xunit;

namespace Daldevel.Tests.Sessions
{
    public class SessionManagerTests
    {
        /// <summary>
        /// The manager finds the session classes in the launcher assembly by their SessionType
        /// attribute and builds them (most through protected constructors) from the settings.
        /// </summary>
        [Fact]
        public void EachRenderedKindIsCreatedAsTheSessionClassRegisteredForIt()
        {
            var manager = new SessionManager(new FileTransferManager(), null, new LogManager(), null);
            var rdp = new RdpSettings { Hostname = "rdp.test:3390" };
            var cases = new (SessionSettings Settings, Type Session)[]
            {
                (rdp, typeof(FreeRdpSession)),
                (new VncSettings(SessionType.VNC) { Hostname = "vnc.test" }, typeof(FreeVncSession)),
                (new ArdSettings { Hostname = "ard.test" }, typeof(FreeArdSession)),
                (new AmtSettings { Hostname = "amt.test" }, typeof(AmtSession)),
                (new VmrcSettings { Hostname = "vcenter.test", VmId = "vm-1" }, typeof(VMRCSession)),
                (new WaykSettings { Hostname = "wayk.test" }, typeof(WaykSession)),
            };

            foreach (var (settings, sessionType) in cases)
            {
                var session = manager.CreateSession(settings);

                Assert.IsType(sessionType, session);
                Assert.Same(settings, session.SessionSettings);
                Assert.Equal(SessionState.Initial, session.State);
            }

            // "host:port" is split before the session reads its settings.
            Assert.Equal("rdp.test", rdp.Hostname);
            Assert.Equal(3390, rdp.Port);
        }
    }
}
