/*
 * Settings for an SFTP session of kind Sftp. It adds the FTP proxy type, SSL and TLS flags, and
 * the IPrivateKeySettings members, where PrivateKeyType None means password sign-in.
 */
using System.Security;

namespace Daldevel.Launcher.Api
{
    public class SftpSettings : DaldevelProtocolSettings, IPrivateKeySettings
    {
        public SftpSettings() : base(SessionType.Sftp)
        { }

        public FtpProxyType ProxyType { get; set; }
        public bool SSL { get; set; }
        public bool TLS { get; set; }
        public bool ShowHiddenFiles { get; set; }

        public PrivateKeyType PrivateKeyType { get; set; }
        public SecureString PrivateKeyData { get; set; }
        public SecureString PrivateKeyPassphrase { get; set; }
        public bool PromtForPrivateKeyPassphrase { get; set; }
    }
}
