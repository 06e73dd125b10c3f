/*
 * Adds nothing to BaseSshSettings but the Tunnel kind.
 */
namespace Daldevel.Launcher.Api
{
    public class SshTunnelSettings : BaseSshSettings
    {
        public SshTunnelSettings() : base(SessionType.Tunnel)
        { }
    }
}
