/*
 * Adds nothing to BaseSshSettings but the SSH kind.
 */
namespace Daldevel.Launcher.Api
{
    public class SshSettings : BaseSshSettings
    {
        public SshSettings() : base(SessionType.SSH)
        { }
    }
}
