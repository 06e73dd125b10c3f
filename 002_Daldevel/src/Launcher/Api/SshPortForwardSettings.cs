/*
 * Adds nothing to BaseSshSettings but the PortForward kind.
 */
namespace Daldevel.Launcher.Api
{
    public class SshPortForwardSettings : BaseSshSettings
    {
        public SshPortForwardSettings() : base(SessionType.PortForward)
        { }
    }
}
