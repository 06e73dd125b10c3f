/*
 * FTP session settings. They add the proxy type and TLS mode to the file transfer base and
 * implement IOverSshSettings with their own gateway properties.
 */
using System.Security;

namespace Daldevel.Launcher.Api
{
    public class FtpSettings : DaldevelProtocolSettings, IOverSshSettings
    {
        public FtpSettings() : base(SessionType.Ftp)
        { }

        public FtpProxyType ProxyType { get; set; }
        public FtpSecurityType SecurityType { get; set; }
        /// <summary>
        /// SSL and TLS are stored beside SecurityType, and nothing here keeps them consistent with
        /// it.
        /// </summary>
        public bool SSL { get; set; }
        public bool TLS { get; set; }

        /// <summary>
        /// These match IOverSshSettings member for member; unlike BaseSshSettings, there is no
        /// AlwaysAskPasswordOverSsh.
        /// </summary>
        public bool UseOverSsh { get; set; }
        public string HostOverSsh { get; set; }
        public int PortOverSsh { get; set; }
        public string UsernameOverSsh { get; set; }
        public SecureString PasswordOverSsh { get; set; }
        public bool PromptForPasswordOverSsh { get; set; }
        public PrivateKeyType PrivateKeyTypeOverSsh { get; set; }
        public SecureString PrivateKeyDataOverSsh { get; set; }
        public SecureString PrivateKeyPassphraseOverSsh { get; set; }
        public bool PromptForPassPhraseOverSsh { get; set; }
    }
}
