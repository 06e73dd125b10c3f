/*
 * Defines the plain data shape of a stored connection entry and of its per-kind settings. The top
 * class holds the common fields: identity, host, URL, command line, screen and desktop options. It
 * also holds one nested object per kind of entry. No member has any logic. Nested parts and the
 * two list members start as new empty instances, so walking them needs no null check. Strings,
 * arrays and numbers keep their language defaults (null, null, zero) when never set.
 */
using System;
using System.Collections.Generic;
using Daldevel.Launcher.Api;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// A stored entry as a Hub vault keeps it (JSON). The members of each kind of entry sit in the
    /// part named after it (RDP, Terminal, Ftp, ...); every part exists even when the JSON leaves it
    /// out. A secret ("Safe..." member) holds a SensitiveProperty as JSON, or raw cipher text.
    /// </summary>
    public class Connection
    {
        /// <summary>
        /// ID is a Guid, while the other identifiers here, such as RepositoryID and
        /// CredentialConnectionID, are plain strings with no format enforced.
        /// </summary>
        public Guid ID { get; set; }
        public string RepositoryID { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// Nothing in this class ties this value to the nested parts: every part below is allocated
        /// whatever the type is.
        /// </summary>
        public ConnectionType ConnectionType { get; set; }
        /// <summary>
        /// References another entry by its string id and a private vault by a search string;
        /// neither is resolved or checked here.
        /// </summary>
        public string CredentialConnectionID { get; set; }
        public string CredentialPrivateVaultSearchString { get; set; }
        public bool PromptCredentials { get; set; }
        public string Host { get; set; }
        public string HostUserName { get; set; }
        public string HostDomain { get; set; }
        public string Url { get; set; }
        public WebBrowserApplication WebBrowserApplication { get; set; }
        public string CommandLine { get; set; }
        public string CommandLineWorkingDirectory { get; set; }
        public bool CommandLineWaitForApplicationToExit { get; set; }
        public ScreenSize ScreenSize { get; set; }
        /// <summary>
        /// A plain int, unlike the enum ScreenSize above; any value is accepted.
        /// </summary>
        public int ScreenColor { get; set; }
        public bool AutoReconnection { get; set; }
        public bool Console { get; set; }
        public bool DisplayConnectionBar { get; set; }
        public KeyboardHook KeyboardHook { get; set; }
        public bool UsesClipboard { get; set; }
        public bool UsesDevices { get; set; }
        public bool UsesHardDrives { get; set; }
        public bool UsesPrinters { get; set; }
        public bool UsesSerialPorts { get; set; }
        public bool UsesSmartDevices { get; set; }
        /// <summary>
        /// These desktop-experience switches sit on the top level, not inside the RDP part, so code
        /// reading RDP settings has to look in both places.
        /// </summary>
        public bool DesktopComposition { get; set; }
        public bool DisableBitmapCache { get; set; }
        public bool DisableFullWindowDrag { get; set; }
        public bool DisableMenuAnims { get; set; }
        public bool DisableThemes { get; set; }
        public bool DisableWallpaper { get; set; }
        public bool FontSmoothing { get; set; }

        /// <summary>
        /// Each of the fifteen parts is allocated by its initializer. The setters still accept
        /// null, so code that assigns a part can undo that guarantee.
        /// </summary>
        public ConnectionCredentials Credentials { get; set; } = new ConnectionCredentials();
        public ConnectionCmd Cmd { get; set; } = new ConnectionCmd();
        /// <summary>
        /// This part holds only a credential reference and a source number, with no user name or
        /// secret of its own.
        /// </summary>
        public ConnectionRunAs RunAsConnection { get; set; } = new ConnectionRunAs();
        public ConnectionFtp Ftp { get; set; } = new ConnectionFtp();
        public ConnectionIntel Intel { get; set; } = new ConnectionIntel();
        public ConnectionProxyTunnel ProxyTunnel { get; set; } = new ConnectionProxyTunnel();
        public ConnectionRDP RDP { get; set; } = new ConnectionRDP();
        public ConnectionScp Scp { get; set; } = new ConnectionScp();
        public ConnectionTeamViewer TeamViewer { get; set; } = new ConnectionTeamViewer();
        public ConnectionTerminal Terminal { get; set; } = new ConnectionTerminal();
        public ConnectionVMRC VMRC { get; set; } = new ConnectionVMRC();
        public ConnectionVNC VNC { get; set; } = new ConnectionVNC();
        public ConnectionWayk Wayk { get; set; } = new ConnectionWayk();
        public ConnectionWeb Web { get; set; } = new ConnectionWeb();
        public ConnectionWebDav WebDav { get; set; } = new ConnectionWebDav();
    }

    /// <summary>
    /// What a credential entry holds.
    /// </summary>
    public class ConnectionCredentials
    {
        public string UserName { get; set; }
        public string Domain { get; set; }
        /// <summary>
        /// Holds the stored form described on Connection, not text usable as a password as it
        /// stands.
        /// </summary>
        public string SafePassword { get; set; }
    }

    public class ConnectionCmd
    {
        public string Host { get; set; }
        public string UserName { get; set; }
        public string Domain { get; set; }
        public string SafePassword { get; set; }
        public string ProcessName { get; set; }
        /// <summary>
        /// ExecutionMode, EmbeddedWaitTime and CaptureOutputMode are raw ints; this class does not
        /// fix their allowed values.
        /// </summary>
        public int ExecutionMode { get; set; }
        public int EmbeddedWaitTime { get; set; }
        public string CaptureOutputFilePath { get; set; }
        public int CaptureOutputMode { get; set; }
        public bool Run64BitsMode { get; set; }
        public bool RunAsAdministrator { get; set; }
        public bool RunAsNetOnly { get; set; }
        /// <summary>
        /// The run-as identity keeps its own user, domain and secret, separate from UserName,
        /// Domain and SafePassword above.
        /// </summary>
        public string RunAsUsername { get; set; }
        public string RunAsDomain { get; set; }
        public string SafeRunAsPassword { get; set; }
        public bool UseDefaultWorkingDirectory { get; set; }
        public bool UseShellExecute { get; set; }
        /// <summary>
        /// Five parameter slots, each with the same three members: a data type number, a default
        /// value and a label. Slots are addressed by the number in the name, not by a collection,
        /// so a sixth slot would need three new properties.
        /// </summary>
        public int Parameter1DataType { get; set; }
        public string Parameter1DefaultValue { get; set; }
        public string Parameter1Label { get; set; }
        public int Parameter2DataType { get; set; }
        public string Parameter2DefaultValue { get; set; }
        public string Parameter2Label { get; set; }
        public int Parameter3DataType { get; set; }
        public string Parameter3DefaultValue { get; set; }
        public string Parameter3Label { get; set; }
        public int Parameter4DataType { get; set; }
        public string Parameter4DefaultValue { get; set; }
        public string Parameter4Label { get; set; }
        public int Parameter5DataType { get; set; }
        public string Parameter5DefaultValue { get; set; }
        public string Parameter5Label { get; set; }
    }

    public class ConnectionRunAs
    {
        public string CredentialConnectionID { get; set; }
        /// <summary>
        /// A raw number beside the string reference above; which of the two applies is not decided
        /// here.
        /// </summary>
        public int CredentialSource { get; set; }
    }

    /// <summary>
    /// FTP, SFTP and TFTP entries.
    /// </summary>
    public class ConnectionFtp
    {
        public string Host { get; set; }
        /// <summary>
        /// Port has no initializer, so an entry that never sets it reads as 0.
        /// </summary>
        public int Port { get; set; }
        public string UserName { get; set; }
        public string SafePassword { get; set; }
        /// <summary>
        /// SecurityType is an enum, while SSL and TLS are separate booleans; each is stored on its
        /// own.
        /// </summary>
        public FtpSecurityType SecurityType { get; set; }
        public bool SSL { get; set; }
        public bool TLS { get; set; }
        public bool PassiveMode { get; set; }
        public bool SecureTransfers { get; set; }
        public bool ClearCommandChannel { get; set; }
        public string CertificatePath { get; set; }
        public string Directory { get; set; }
        public string LocalPath { get; set; }
        public bool ShowFilesInTreeView { get; set; }
        public bool ShowHiddenFiles { get; set; }
        public bool ShowLocalFiles { get; set; }
        public bool CommandReplyLogEnabled { get; set; }
        public string LogPath { get; set; }
        public bool LogToFile { get; set; }
        public int VerboseLevel { get; set; }
        public PrivateKeyType PrivateKeyType { get; set; }
        /// <summary>
        /// There are two pass phrase members: SafePrivateKeyPassPhrase in the stored secret form,
        /// and PrivateKeyPassPhrase, a plain string whose name lacks the Safe prefix.
        /// </summary>
        public string SafePrivateKeyData { get; set; }
        public string SafePrivateKeyPassPhrase { get; set; }
        public string PrivateKeyPassPhrase { get; set; }
        public bool PrivateKeyPromptForPassPhrase { get; set; }
        public bool UseSshAuthenticationAgent { get; set; }
        public bool UseFtpOverSsh { get; set; }
        /// <summary>
        /// A second host for FTP over SSH, with its own port and user. FtpSshPassword has no Safe
        /// prefix, so a search for Safe members does not find it.
        /// </summary>
        public string FtpSshHost { get; set; }
        public int FtpSshPort { get; set; }
        public string FtpSshUserName { get; set; }
        public string FtpSshPassword { get; set; }
        public bool UseProxy { get; set; }
        /// <summary>
        /// Uses FtpProxyType, unlike the SCP and WebDAV parts, which use ProxyTunnelType.
        /// </summary>
        public FtpProxyType ProxyType { get; set; }
        public string ProxyUrl { get; set; }
        public int ProxyPort { get; set; }
        public string ProxyUserName { get; set; }
        public string ProxyDomain { get; set; }
        public string SafeProxyPassword { get; set; }
        public bool ProxyBypassOnLocal { get; set; }
    }

    /// <summary>
    /// Intel AMT entries.
    /// </summary>
    public class ConnectionIntel
    {
        /// <summary>
        /// This part holds no host of its own, only port, user, secret and view options.
        /// </summary>
        public int Port { get; set; }
        public string Username { get; set; }
        public string SafePassword { get; set; }
        /// <summary>
        /// VncEncoding here and VNCEncoding in ConnectionVNC are two different type names, since C#
        /// names are case-sensitive.
        /// </summary>
        public VncEncoding PreferredEncoding { get; set; }
        public bool ViewOnly { get; set; }
    }

    public class ConnectionProxyTunnel
    {
        /// <summary>
        /// Host/Port and LocalHost/LocalPort are separate pairs, and both ports read as 0 when
        /// never set.
        /// </summary>
        public string Host { get; set; }
        public int Port { get; set; }
        public string Username { get; set; }
        public string SafePassword { get; set; }
        public string LocalHost { get; set; }
        public int LocalPort { get; set; }
        public ProxyTunnelType ProxyType { get; set; }
        /// <summary>
        /// ProxyHost and ProxyPort are a third host and port pair, separate from the two above.
        /// </summary>
        public string ProxyHost { get; set; }
        public int ProxyPort { get; set; }
    }

    public class ConnectionRDP
    {
        public string UserName { get; set; }
        public string Domain { get; set; }
        public string SafePassword { get; set; }
        /// <summary>
        /// Plain ints with no bounds checked here; 0 is what an entry without them reads as.
        /// </summary>
        public int CustomWidth { get; set; }
        public int CustomHeight { get; set; }
        public bool AllowBackgroundInput { get; set; }
        public int AzureInstanceID { get; set; }
        public string AzureRoleName { get; set; }
        public bool BandWidthAutoDetect { get; set; }
        public bool BarPinned { get; set; }
        public FreeRDPCodecLevel FreeRDPCodecLevel { get; set; }
        public bool Compression { get; set; }
        /// <summary>
        /// A DefaultBoolean rather than the plain bool used by NetworkLevelAuthentication next to
        /// it.
        /// </summary>
        public DefaultBoolean EnableCredSSPSupport { get; set; }
        public bool NetworkLevelAuthentication { get; set; }
        public bool EnableSuperPan { get; set; }
        public bool TlsSecurity { get; set; }
        public bool PublicMode { get; set; }
        public bool RedirectDirectX { get; set; }
        public bool RestrictedAdminMode { get; set; }
        /// <summary>
        /// KeepAliveInterval and MinInputSendInterval are ints, and this class states no unit for
        /// them.
        /// </summary>
        public int KeepAliveInterval { get; set; }
        /// <summary>
        /// The layout is kept as text; nothing here parses it.
        /// </summary>
        public string KeyboardLayoutStr { get; set; }
        public string LoadBalanceInfo { get; set; }
        public int MinInputSendInterval { get; set; }
        /// <summary>
        /// The gateway usage method is an enum, but the credential source and profile usage method
        /// below are raw ints.
        /// </summary>
        public RDPGatewayUsageMethod GatewayUsageMethod { get; set; }
        public int GatewayCredentialsSource { get; set; }
        public int GatewayProfileUsageMethod { get; set; }
        public string GatewayHostname { get; set; }
        public string GatewayUserName { get; set; }
        public string GatewayDomain { get; set; }
        /// <summary>
        /// Safe sits in the middle of this name rather than at the start, so a search for members
        /// beginning with Safe misses it.
        /// </summary>
        public string GatewaySafePassword { get; set; }
    }

    /// <summary>
    /// Has no user name member, unlike the FTP and WebDAV parts; it holds only the host, secrets,
    /// key settings, browsing options and proxy data.
    /// </summary>
    public class ConnectionScp
    {
        public string Host { get; set; }
        public int Port { get; set; }
        public string SafePassword { get; set; }
        public PrivateKeyType PrivateKeyType { get; set; }
        public string SafePrivateKeyData { get; set; }
        public string SafePrivateKeyPassPhrase { get; set; }
        public bool PrivateKeyPromptForPassPhrase { get; set; }
        public bool UseSshAuthenticationAgent { get; set; }
        public bool PassiveMode { get; set; }
        public bool SecureTransfers { get; set; }
        public bool ClearCommandChannel { get; set; }
        public string CertificatePath { get; set; }
        public string Directory { get; set; }
        public string LocalPath { get; set; }
        public bool ShowFilesInTreeView { get; set; }
        public bool ShowHiddenFiles { get; set; }
        public bool ShowLocalFiles { get; set; }
        public string LogPath { get; set; }
        public bool LogToFile { get; set; }
        public int VerboseLevel { get; set; }
        public bool UseProxy { get; set; }
        /// <summary>
        /// Uses the same ProxyTunnelType enum as the WebDAV and proxy tunnel parts, with the proxy
        /// host named ProxyUrl.
        /// </summary>
        public ProxyTunnelType ProxyType { get; set; }
        public string ProxyUrl { get; set; }
        public int ProxyPort { get; set; }
        public string ProxyUserName { get; set; }
        public string ProxyDomain { get; set; }
        public string SafeProxyPassword { get; set; }
        public bool ProxyBypassOnLocal { get; set; }
    }

    public class ConnectionTeamViewer
    {
        /// <summary>
        /// A string here, not a Guid like Connection.ID.
        /// </summary>
        public string ID { get; set; }
        public string SafePassword { get; set; }
        public bool PromptForPassword { get; set; }
        /// <summary>
        /// Shares its name with Connection.ConnectionType but is a plain int of this part, not that
        /// enum.
        /// </summary>
        public int ConnectionType { get; set; }
        public int WaitTime { get; set; }
    }

    /// <summary>
    /// SSH shell, SSH tunnel, SSH proxy and Telnet entries.
    /// </summary>
    public class ConnectionTerminal
    {
        public string Host { get; set; }
        /// <summary>
        /// The port is named HostPort here, and the proxy port ProxyHostPort below, where other
        /// parts use Port.
        /// </summary>
        public int HostPort { get; set; }
        public string Username { get; set; }
        public string SafePassword { get; set; }
        public PrivateKeyType PrivateKeyType { get; set; }
        public string SafePrivateKeyData { get; set; }
        public string SafePrivateKeyPassPhrase { get; set; }
        public bool PrivateKeyPromptForPassPhrase { get; set; }
        public bool TryAgent { get; set; }
        public bool AllowAgentForwarding { get; set; }
        public bool AlwaysAskForPassword { get; set; }
        /// <summary>
        /// Starts as an empty list, while the two macro arrays below start null. Readers must check
        /// the arrays for null, but not this list, unless something assigns null to it.
        /// </summary>
        public List<TerminalPortForward> PortForwards { get; set; } = new List<TerminalPortForward>();
        /// <summary>
        /// Each macro array pairs with a delay and an enter-after-command flag; the after-connect
        /// and before-disconnect sets are independent.
        /// </summary>
        public string[] AfterConnectMacros { get; set; }
        public int AfterConnectMacroDelay { get; set; }
        public bool AfterConnectMacroEnterAfterCommand { get; set; }
        public string[] BeforeDisconnectMacros { get; set; }
        public int BeforeDisconnectMacroDelay { get; set; }
        public bool BeforeDisconnectMacroEnterAfterCommand { get; set; }
        public TerminalDisconnectAction DisconnectAction { get; set; }
        public bool HideOnConnect { get; set; }
        public bool NoShell { get; set; }
        public bool SilentMode { get; set; }
        public int ReconnectDelay { get; set; }
        public bool EnableTCPKeepalives { get; set; }
        public int TCPKeepaliveInterval { get; set; }
        public InternetProtocol InternetProtocol { get; set; }
        public bool UseX11Forwarding { get; set; }
        public string X11DisplayLocation { get; set; }
        public string X11AuthorityFilePath { get; set; }
        public X11AuthenticationProtocol X11Protocol { get; set; }
        /// <summary>
        /// The SSH gateway has its own host, port, user, secret and key. Its key data member,
        /// SSHGatewayPrivateKeyData, has no Safe prefix, unlike SafePrivateKeyData above.
        /// </summary>
        public bool UseSSHGateway { get; set; }
        public string SSHGatewayHost { get; set; }
        public int SSHGatewayPort { get; set; }
        public string SSHGatewayUsername { get; set; }
        public string SafeSSHGatewayPassword { get; set; }
        public bool SSHGatewayPromptForCredentials { get; set; }
        public PrivateKeyType SSHGatewayPrivateKeyType { get; set; }
        public string SSHGatewayPrivateKeyData { get; set; }
        public string SafeSSHGatewayPrivateKeyPassPhrase { get; set; }
        public bool SSHGatewayPrivateKeyPromptForPassPhrase { get; set; }
        public TerminalProxyType ProxyType { get; set; }
        public string ProxyHost { get; set; }
        public int ProxyHostPort { get; set; }
        public string ProxyUsername { get; set; }
        public string SafeProxyPassword { get; set; }
        public string ProxyExcludedHosts { get; set; }
        public bool ProxyLocalHostConnections { get; set; }
        public TerminalDnsLookupType ProxyDnsLookupType { get; set; }
        public string ProxyTelnetCommand { get; set; }
        public int VerboseLevel { get; set; }
        public bool EnableLogging { get; set; }
    }

    /// <summary>
    /// One forward rule. Mode selects the kind of forward, and Source/SourcePort and
    /// Destination/DestinationPort are its two host and port pairs, with ports reading 0 when never
    /// set.
    /// </summary>
    public class TerminalPortForward
    {
        public PortForwardMode Mode { get; set; }
        public string Source { get; set; }
        public int SourcePort { get; set; }
        public string Destination { get; set; }
        public int DestinationPort { get; set; }
    }

    public class ConnectionVMRC
    {
        /// <summary>
        /// The host member is named Hostname in this part, not Host.
        /// </summary>
        public string Hostname { get; set; }
        public int Port { get; set; }
        public string UserName { get; set; }
        public string SafePassword { get; set; }
        public string VMid { get; set; }
    }

    /// <summary>
    /// VNC and Apple Remote Desktop entries, and the host of AMT ones.
    /// </summary>
    public class ConnectionVNC
    {
        public string Host { get; set; }
        public int Port { get; set; }
        /// <summary>
        /// MsUser and MsSafePassword form a second user and secret pair beside SafePassword; this
        /// part has no plain user member to go with SafePassword.
        /// </summary>
        public string MsUser { get; set; }
        public string SafePassword { get; set; }
        public string MsSafePassword { get; set; }
        public VNCAuthentificationType AuthentificationType { get; set; }
        public VNCEncoding PreferredEncoding { get; set; }
        /// <summary>
        /// A raw int; its values are not listed in this class.
        /// </summary>
        public int ARDSessionSelectRequestType { get; set; }
        public string ProxyHost { get; set; }
        public bool ViewOnly { get; set; }
    }

    public class ConnectionWayk
    {
        public string Host { get; set; }
        /// <summary>
        /// The port reads as 0 when never set, like the other parts' ports.
        /// </summary>
        public int Port { get; set; }
        public string Username { get; set; }
        public string SafePassword { get; set; }
        public WaykAuthType PreferredAuthType { get; set; }
        public WaykQualityMode QualityMode { get; set; }
        public bool Scaled { get; set; }
    }

    /// <summary>
    /// Web site entries. ChromeProxyType and MozillaProxyType keep the stored numbers.
    /// </summary>
    public class ConnectionWeb
    {
        public string UserName { get; set; }
        public string Domain { get; set; }
        public string SafePassword { get; set; }
        public WebBrowserAuthenticationMode AuthenticationMode { get; set; }
        public bool AlwaysLaunchOnProtocolRequest { get; set; }
        public bool AutoFillLogin { get; set; }
        public bool AutoSubmit { get; set; }
        public bool AutomaticRefresh { get; set; }
        public int AutomaticRefreshTime { get; set; }
        public int DelayedRefreshTime { get; set; }
        public BrowserExtensionLinkerCompareType BrowserExtensionLinkerCompareType { get; set; }
        public int ChromeProxyType { get; set; }
        public int MozillaProxyType { get; set; }
        /// <summary>
        /// Also a raw int, like the Chrome and Mozilla proxy types above; ProxyUrl, ProxyPort and
        /// ProxyExcludedList follow as plain values.
        /// </summary>
        public int MozillaManualProxyConfigurationProxyType { get; set; }
        public string ProxyUrl { get; set; }
        public int ProxyPort { get; set; }
        public string ProxyExcludedList { get; set; }
        /// <summary>
        /// Starts empty like Terminal.PortForwards; each element describes one extra field to fill.
        /// </summary>
        public List<WebCustomAutoFillItem> CustomAutoFillHtmlItems { get; set; } = new List<WebCustomAutoFillItem>();
        public string CustomJavaScript { get; set; }
        public bool DisableAutomation { get; set; }
        public bool EnableKeyboardShortcuts { get; set; }
        public bool EnableWebBrowserExtension { get; set; }
        public bool Force32Bit { get; set; }
        public bool ForceHttps { get; set; }
        public bool IgnoreCertificateAuthentication { get; set; }
        public bool IgnoreCertificateErrors { get; set; }
        public string LanguageCode { get; set; }
        public bool NoMerge { get; set; }
        public bool PrivateSession { get; set; }
        public string RegularExpression { get; set; }
        public bool ScriptErrorsSuppressed { get; set; }
        public bool ShowFavicon { get; set; }
        public bool ShowToolbar { get; set; }
        public bool ShowUrl { get; set; }
        public bool UrlEncodeBasicAuthentication { get; set; }
        public DefaultBoolean UseLegacyClick { get; set; }
        /// <summary>
        /// Two parallel sets of form control ids, one plain and one with the Mobile prefix. Each
        /// set has form, user, password, domain, submit and one-time-code members, and changing one
        /// set does not touch the other.
        /// </summary>
        public string FormId { get; set; }
        public string UserNameControlId { get; set; }
        public string PasswordControlId { get; set; }
        public string DomainControlId { get; set; }
        public string SubmitControlId { get; set; }
        public string OTPControlId { get; set; }
        public string MobileFormId { get; set; }
        public string MobileUserNameControlId { get; set; }
        public string MobilePasswordControlId { get; set; }
        public string MobileDomainControlId { get; set; }
        public string MobileSubmitControlId { get; set; }
        public string MobileOTPControlId { get; set; }
        /// <summary>
        /// The OTP settings are raw values: code size, hash algorithm and time step are ints, and
        /// OTPKey is a plain string without the Safe prefix.
        /// </summary>
        public int OTPCodeSize { get; set; }
        public string OTPCredentialId { get; set; }
        public int OTPHashAlgorithm { get; set; }
        public string OTPKey { get; set; }
        public int OTPTimeStep { get; set; }
        public string OTPPrivateVaultSearchString { get; set; }
    }

    public class WebCustomAutoFillItem
    {
        public string Name { get; set; }
        public string HtmlControlID { get; set; }
        /// <summary>
        /// Value is kept as a plain string; Prompt is a separate flag beside it.
        /// </summary>
        public string Value { get; set; }
        public string FormID { get; set; }
        public string InputType { get; set; }
        public bool Prompt { get; set; }
    }

    public class ConnectionWebDav
    {
        public string Host { get; set; }
        public int Port { get; set; }
        public string UserName { get; set; }
        public string SafePassword { get; set; }
        public bool UseSsl { get; set; }
        /// <summary>
        /// HomeDirectory and Directory are both kept, and nothing here relates one to the other.
        /// </summary>
        public string HomeDirectory { get; set; }
        public bool SecureTransfers { get; set; }
        public bool ClearCommandChannel { get; set; }
        public string CertificatePath { get; set; }
        public string Directory { get; set; }
        public string LocalPath { get; set; }
        public bool ShowFilesInTreeView { get; set; }
        public bool ShowLocalFiles { get; set; }
        public bool CommandReplyLogEnabled { get; set; }
        public string LogPath { get; set; }
        public bool LogToFile { get; set; }
        public int VerboseLevel { get; set; }
        /// <summary>
        /// WebDAV over SSH has its own host, port, user, SafeSshPassword and always-ask flag,
        /// separate from UserName and SafePassword above.
        /// </summary>
        public bool UseWebDavOverSsh { get; set; }
        public string SshHost { get; set; }
        public int SshPort { get; set; }
        public string SshUserName { get; set; }
        public string SafeSshPassword { get; set; }
        public bool SshAlwaysAskForPassword { get; set; }
        public PrivateKeyType PrivateKeyType { get; set; }
        public string SafePrivateKeyData { get; set; }
        public string SafePrivateKeyPassPhrase { get; set; }
        public bool PrivateKeyPromptForPassPhrase { get; set; }
        public bool UseSshAuthenticationAgent { get; set; }
        public bool UseProxy { get; set; }
        public ProxyTunnelType ProxyType { get; set; }
        /// <summary>
        /// The proxy host is named ProxyHost here, where the SCP part names it ProxyUrl, though
        /// both use ProxyTunnelType.
        /// </summary>
        public string ProxyHost { get; set; }
        public int ProxyPort { get; set; }
        public string ProxyUserName { get; set; }
        public string ProxyDomain { get; set; }
        public string SafeProxyPassword { get; set; }
        public bool ProxyBypassOnLocal { get; set; }
    }
}
