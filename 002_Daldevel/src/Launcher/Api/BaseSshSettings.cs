/*
 * Holds the settings of an SSH-based session as plain properties. They are grouped as key-based
 * sign-in (IPrivateKeySettings), an optional SSH gateway (IOverSshSettings), port forwards,
 * connect and disconnect macros, X11 forwarding and disconnect handling. A subclass passes its
 * SessionType through the protected constructor, and nothing here checks how the values relate.
 */
using System.Security;

namespace Daldevel.Launcher.Api
{
    /// <summary>
    /// Common base of the SSH shell, tunnel and port forward settings.
    /// </summary>
    public abstract class BaseSshSettings : TerminalSettings, IPrivateKeySettings, IOverSshSettings
    {
        protected BaseSshSettings(SessionType sessionType) : base(sessionType)
        { }

        /// <summary>
        /// These four implement IPrivateKeySettings; PromtForPrivateKeyPassphrase must keep the
        /// interface's spelling, or the class stops implementing it.
        /// </summary>
        public PrivateKeyType PrivateKeyType { get; set; }
        public SecureString PrivateKeyData { get; set; }
        public SecureString PrivateKeyPassphrase { get; set; }
        public bool PromtForPrivateKeyPassphrase { get; set; }
        public bool UseAgent { get; set; }
        public bool UseSshAuthenticationAgent { get; set; }
        public bool AllowAgentForwarding { get; set; }

        /// <summary>
        /// This group implements IOverSshSettings; AlwaysAskPasswordOverSsh is the only member here
        /// that the interface does not declare.
        /// </summary>
        public bool UseOverSsh { get; set; }
        public string HostOverSsh { get; set; }
        public int PortOverSsh { get; set; }
        public string UsernameOverSsh { get; set; }
        public SecureString PasswordOverSsh { get; set; }
        public bool PromptForPasswordOverSsh { get; set; }
        public bool AlwaysAskPasswordOverSsh { get; set; }
        public PrivateKeyType PrivateKeyTypeOverSsh { get; set; }
        public SecureString PrivateKeyDataOverSsh { get; set; }
        public SecureString PrivateKeyPassphraseOverSsh { get; set; }
        public bool PromptForPassPhraseOverSsh { get; set; }

        /// <summary>
        /// PortForward values are read-only after construction, so changing a forward means
        /// building a new one and replacing its element.
        /// </summary>
        public PortForward[] PortForwards { get; set; }

        /// <summary>
        /// Each macro list pairs with its own enter flag and delay, so the connect and disconnect
        /// sequences are configured independently.
        /// </summary>
        public string[] AfterConnectMacros { get; set; }
        public bool AfterConnectMacroEnterAfterCommand { get; set; }

        /// <summary>
        /// Milliseconds to wait after each macro.
        /// </summary>
        public int AfterConnectMacroDelay { get; set; }
        public string[] BeforeDisconnectMacros { get; set; }
        public bool BeforeDisconnectMacroEnterAfterCommand { get; set; }

        /// <summary>
        /// Milliseconds to wait after each macro.
        /// </summary>
        public int BeforeDisconnectMacroDelay { get; set; }

        public bool X11Forwarding { get; set; }
        public string X11Display { get; set; }
        public string X11AuthorityFile { get; set; }
        /// <summary>
        /// X11Display and X11AuthorityFile are plain strings, and nothing here ties them to
        /// X11Forwarding being on.
        /// </summary>
        public X11AuthenticationProtocol X11Protocol { get; set; }

        public TerminalDisconnectAction DisconnectAction { get; set; }
        public int ReconnectDelay { get; set; }
        public bool EnableTCPKeepalives { get; set; }
        public int TCPKeepaliveInterval { get; set; }
        public bool HideOnConnect { get; set; }
        public bool NoShell { get; set; }
        public bool SilentMode { get; set; }
    }
}
