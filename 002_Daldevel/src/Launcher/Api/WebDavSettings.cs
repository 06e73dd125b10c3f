/*
 * Settings for a WebDAV session of kind WebDav. The OverSsh group fills IOverSshSettings with its
 * own SSH host, port and credentials. Its key members follow PrivateKeyTypeOverSsh, where None
 * means password sign-in.
 */
using System.Security;

namespace Daldevel.Launcher.Api
{
    public class WebDavSettings : DaldevelProtocolSettings, IOverSshSettings
    {
        public WebDavSettings() : base(SessionType.WebDav)
        { }

        public string HomeDirectory { get; set; }
        public bool UseWebDavSSL { get; set; }
        public bool SSL { get; set; }
        public ProxyTunnelType ProxyTunnelType { get; set; }

        public bool UseOverSsh { get; set; }
        public string HostOverSsh { get; set; }
        public int PortOverSsh { get; set; }
        public string UsernameOverSsh { get; set; }
        /// <summary>
        /// This and the other two OverSsh SecureString members are read from plain JSON strings by
        /// SecureStringConverter.
        /// </summary>
        public SecureString PasswordOverSsh { get; set; }
        public bool PromptForPasswordOverSsh { get; set; }
        public PrivateKeyType PrivateKeyTypeOverSsh { get; set; }
        public SecureString PrivateKeyDataOverSsh { get; set; }
        public SecureString PrivateKeyPassphraseOverSsh { get; set; }
        public bool PromptForPassPhraseOverSsh { get; set; }
    }
}
