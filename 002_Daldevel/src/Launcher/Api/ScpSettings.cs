/*
 * Settings for an SCP session of kind Scp. The key members below fill IPrivateKeySettings:
 * PrivateKeyType None signs in with the password, and any other value signs in with
 * PrivateKeyData.
 */
using System.Security;

namespace Daldevel.Launcher.Api
{
    public class ScpSettings : DaldevelProtocolSettings, IPrivateKeySettings, IDomainSettings
    {
        public ScpSettings() : base(SessionType.Scp)
        { }

        public string Domain { get; set; }
        public ProxyTunnelType ProxyTunnelType { get; set; }
        public bool ShowHiddenFiles { get; set; }

        public PrivateKeyType PrivateKeyType { get; set; }
        public SecureString PrivateKeyData { get; set; }
        public SecureString PrivateKeyPassphrase { get; set; }
        public bool PromtForPrivateKeyPassphrase { get; set; }
    }
}
