/*
 * Maps a stored asset entry onto typed SSH shell settings and turns them into the launcher's
 * SshSettings. Each property pairs a private string key with the base model's GetProperty and
 * SetProperty, reads the first element of the matching typed value array, and falls back to a
 * fixed default when the property is absent or empty. Enum values are read back from integer
 * storage and cast to their enum. ToLauncherModel reads the properties and wraps secrets through
 * SecureStringHelper.FromString. It adds gateway fields only when UseSSHGateway is true and maps
 * three enums through the private Convert overloads.
 */
using System.Text;
using Daldevel.Hub;
using Daldevel.Hub.Interoperability.Common;
using Daldevel.Launcher.Api;
using Daldevel.Launcher.Hub.Attributes;
using PrivateKeyType = Daldevel.Hub.PrivateKeyType;
using X11AuthenticationProtocol = Daldevel.Hub.X11AuthenticationProtocol;

namespace Daldevel.Launcher.Hub.Models.SSHShell
{
    /// <summary>
    /// Tags the class with the definition key "!SshShell" and SessionType.SshShell. Apart from the
    /// key strings, the class keeps no state of its own, so every value lives in the AssetEntry
    /// handed to the base constructor.
    /// </summary>
    [EntryDefinitionKey("!SshShell", SessionType.SshShell)]
    public class SSHShellModel : BaseHubModel
    {
        #region Keys

        /// <summary>
        /// Each key names one stored property in the entry, and each begins with "!". Many are
        /// exactly 16 characters and stop mid-word, so a key cannot be rebuilt from its property
        /// name. Retyping or renaming one makes the getter return its fallback for every entry
        /// saved under the old string.
        /// </summary>
        private readonly string afterConnectMacroDelayKey               = "!AftConMacroDela";
        private readonly string afterConnectMacroEnterAfterCommandKey   = "!AftConMacroEnte";
        private readonly string afterConnectMacrosKey                   = "!AftConMacros";
        private readonly string allowAgentForwardingKey                 = "!AllowAgentForwa";
        private readonly string alwaysAskForPasswordKey                 = "!AlwaysAskForPas";
        private readonly string autoWrapKey                             = "!AutoWrap";
        private readonly string backspaceKeyModeKey                     = "!BackspaceKeyMod";
        private readonly string beforeDisconnectMacroDelayKey           = "!BeforeDcMacroDe";
        private readonly string beforeDisconnectMacroEnterAfterCommandKey = "!BeforeDcMacroEn";
        private readonly string beforeDisconnectMacrosKey               = "!BeforeDcMacros";
        private readonly string bellModeKey                             = "!BellMode";
        private readonly string closeOnDisconnectKey                    = "!CloseOnDc";
        private readonly string cursorBlinkKey                          = "!CursorBlink";
        private readonly string cursorKeyModeKey                        = "!CursorKeyMode";
        private readonly string cursorTypeKey                           = "!CursorType";
        private readonly string disableKeypadModeKey                    = "!DisableKeypadMo";
        private readonly string doubleClickDelimitersKey                = "!DoubleClickDeli";
        private readonly string enableLoggingKey                        = "!EnableLogging";
        private readonly string enableTCPKeepalivesKey                  = "!EnableTCPKeepal";
        private readonly string encodingKey                             = "!Encoding";
        private readonly string fontModeKey                             = "!FontMode";
        private readonly string forceNonDestructiveBackspaceKey         = "!ForceNonDestruc";
        private readonly string functionKeysModeKey                     = "!FunctionKeysMod";
        private readonly string gssApiAuthenticationKey                 = "!GssApiAuth";
        private readonly string homeEndKeyModeKey                       = "!HomeEndKeyMode";
        private readonly string hostKey                                 = "!Host";
        private readonly string hostPortKey                             = "!HostPort";
        private readonly string implicitCRinLFKey                       = "!ImplicitCRinLF";
        private readonly string implicitLFinCRKey                       = "!ImplicitLFinCR";
        private readonly string initialKeypadModeKey                    = "!KeypadMode";
        private readonly string internetProtocolKey                     = "!InternetProtoco";
        private readonly string localEchoKey                            = "!LocalEcho";
        private readonly string logModeKey                              = "!LogMode";
        private readonly string logOverwriteModeKey                     = "!LogOverwriteMod";
        private readonly string logPathKey                              = "!LogPath";
        private readonly string maxScrollbackLinesKey                   = "!MaxScrollbackLi";
        private readonly string mouseClickModeKey                       = "!MouseClickMode";
        private readonly string overrideTerminalNameKey                 = "!OverrideTermina";
        /// <summary>
        /// The direct-connection private key settings use the short "!PK" keys, while the gateway's
        /// own key settings further down use separate "!SSHGw" keys. The two sets are therefore
        /// stored and read independently for the same entry.
        /// </summary>
        private readonly string privateKeyConnectionIDKey               = "!PKConID";
        private readonly string privateKeyDataKey                       = "!PKData";
        private readonly string privateKeyFileNameKey                   = "!PKFileName";
        private readonly string privateKeyPassPhraseKey                 = "!PKPP";
        private readonly string privateKeyPromptForPassPhraseKey        = "!PKPromptForPP";
        private readonly string privateKeyTypeKey                       = "!PKType";
        private readonly string proxyDnsLookupTypeKey                   = "!ProxyDnsLookupT";
        private readonly string proxyExcludedHostsKey                   = "!ProxyExcludedHo";
        private readonly string proxyHostKey                            = "!ProxyHost";
        private readonly string proxyHostPortKey                        = "!ProxyHostPort";
        private readonly string proxyLocalHostConnectionsKey            = "!ProxyLocalHostC";
        private readonly string proxyModeKey                            = "!ProxyMode";
        private readonly string proxypasswordKey                        = "!ProxyPwd";
        private readonly string proxyTelnetCommandKey                   = "!ProxyTelnetComm";
        private readonly string proxyTypeKey                            = "!ProxyType";
        private readonly string proxyUserNameKey                        = "!ProxyUserName";
        private readonly string remoteCommandKey                        = "!RemoteCommand";
        /// <summary>
        /// Gateway keys are only read by their properties. ToLauncherModel copies the gateway
        /// values out only when the value under "!UseSSHGw" reads as true.
        /// </summary>
        private readonly string sshGatewayCredentialConnectionIDKey     = "!SSHGwCredConID";
        private readonly string sshGatewayCredentialSourceKey           = "!SSHGwCredSrc";
        private readonly string sshGatewayHostKey                       = "!SSHGwHost";
        private readonly string sshGatewayPasswordKey                   = "!SSHGwPassword";
        private readonly string sshGatewayPortKey                       = "!SSHGwPort";
        private readonly string sshGatewayPrivateKeyConnectionIDKey     = "!SSHGwPKConID";
        private readonly string sshGatewayPrivateKeyDataKey             = "!SSHGwPKData";
        private readonly string sshGatewayPrivateKeyFileNameKey         = "!SSHGwPKFileName";
        private readonly string sshGatewayPrivateKeyPassPhraseKey       = "!SSHGwPKPP";
        private readonly string sshGatewayPrivateKeyPromptForPassPhraseKey = "!SSHGwPKPromptFo";
        private readonly string sshGatewayPrivateKeyTypeKey             = "!SSHGwPKType";
        private readonly string sshGatewayUsernameKey                   = "!SSHGwUsername";
        private readonly string tcpKeepaliveIntervalKey                 = "!TCPKeepaliveInt";
        private readonly string tryAgentKey                             = "!TryAgent";
        private readonly string useSSHGatewayKey                        = "!UseSSHGw";
        private readonly string useX11ForwardingKey                     = "!UseX11Forwardin";
        private readonly string verboseKey                               = "!Verbose";
        private readonly string x11AuthorityFilePathKey                 = "!X11AuthorityFil";
        private readonly string x11DisplayLocationKey                   = "!X11DisplayLocat";
        private readonly string x11ProtocolKey                          = "!X11Protocol";

        #endregion

        /// <summary>
        /// Only forwards the entry to the base class. Each getter below calls GetProperty on every
        /// access instead of caching, so a change made to the entry elsewhere is seen on the next
        /// read.
        /// </summary>
        public SSHShellModel(AssetEntry entry) : base(entry) {}

        #region Properties

        /// <summary>
        /// The properties below follow four read patterns by type: integer or enum, boolean, single
        /// string, and string array. Each pattern has its own empty-case fallback.
        /// </summary>
        public int AfterConnectMacroDelay
        {
            get
            {
                // GetProperty returns null when the entry has no property under this key. The null
                // test must come first, because the Length check on the next part would otherwise
                // dereference null.
                var prop = GetProperty(afterConnectMacroDelayKey);
                // An absent property and an empty IntegerValues array both yield 0. Otherwise only
                // element 0 is used and narrowed with the explicit int cast; any further elements
                // are ignored.
                return prop is null || prop.IntegerValues.Length == 0 ? 0 : (int)prop.IntegerValues[0];
            }
            // The getter reads IntegerValues, so a round trip depends on SetProperty storing data
            // given the Integer type in that array.
            set => this.SetProperty(afterConnectMacroDelayKey, value, AssetPropertyType.Integer);
        }

        public bool AfterConnectMacroEnterAfterCommand
        {
            get
            {
                var prop = GetProperty(afterConnectMacroEnterAfterCommandKey);
                // The && chain short-circuits left to right: the null test guards the Length
                // check, and the Length check guards index 0. An absent or empty property
                // therefore reads as false instead of throwing.
                return !(prop is null) && prop.BooleanValues.Length != 0 && prop.BooleanValues[0];
            }
            set => SetProperty(afterConnectMacroEnterAfterCommandKey, value, AssetPropertyType.Boolean);
        }

        public string[] AfterConnectMacros
        {
            get
            {
                var prop = GetProperty(afterConnectMacrosKey);
                // An absent or empty property returns a new zero-length array on each call, so
                // callers can enumerate without a null check. A non-empty property returns
                // StringValues with all its elements, unlike the single-string getters that keep
                // only element 0.
                return prop is null || prop.StringValues.Length == 0 ? new string[0] : prop.StringValues;
            }
            // The whole array is written as String data, and the getter hands back every element.
            // The macro order set here is the order ToLauncherModel passes on to
            // SshSettings.AfterConnectMacros.
            set => SetProperty(afterConnectMacrosKey, value, AssetPropertyType.String);
        }

        public bool AllowAgentForwarding
        {
            get
            {
                var prop = GetProperty(allowAgentForwardingKey);
                return !(prop is null) && prop.BooleanValues.Length != 0 && prop.BooleanValues[0];
            }
            set => SetProperty(allowAgentForwardingKey, value, AssetPropertyType.Boolean);
        }

        public bool AlwaysAskForPassword
        {
            get
            {
                var prop = GetProperty(alwaysAskForPasswordKey);
                // ToLauncherModel passes this as PromptForPassword and also passes
                // Credentials.Password, so both values reach SshSettings together.
                return !(prop is null) && prop.BooleanValues.Length != 0 && prop.BooleanValues[0];
            }
            set => SetProperty(alwaysAskForPasswordKey, value, AssetPropertyType.Boolean);
        }

        public TerminalAutoWrap AutoWrap
        {
            get
            {
                var prop = GetProperty(autoWrapKey);
                // An absent property reads as TerminalAutoWrap.Default. A stored number is cast
                // through int to the enum with no range check, so a stored 9 with no matching
                // member comes back as (TerminalAutoWrap)9 rather than Default.
                return prop is null || prop.IntegerValues.Length == 0 ? TerminalAutoWrap.Default : (TerminalAutoWrap)(int)prop.IntegerValues[0];
            }
            // Passes the enum with its own AssetPropertyType rather than Integer, while the getter
            // still reads IntegerValues. Every enum property below uses this same pairing of
            // setter type and integer read.
            set => this.SetProperty(autoWrapKey, value, AssetPropertyType.TerminalAutoWrap);
        }

        public TerminalBackspaceKeyMode BackspaceKeyMode
        {
            get
            {
                var prop = GetProperty(backspaceKeyModeKey);
                return prop is null || prop.IntegerValues.Length == 0 ? TerminalBackspaceKeyMode.Default : (TerminalBackspaceKeyMode)(int)prop.IntegerValues[0];
            }
            set => this.SetProperty(backspaceKeyModeKey, value, AssetPropertyType.TerminalBackspaceKeyMode);
        }

        public int BeforeDisconnectMacroDelay
        {
            get
            {
                var prop = GetProperty(beforeDisconnectMacroDelayKey);
                // Mirrors AfterConnectMacroDelay under a separate key, so the two delays are
                // stored and defaulted independently. No range check is applied, so a negative
                // number is returned exactly as stored.
                return prop is null || prop.IntegerValues.Length == 0 ? 0 : (int)prop.IntegerValues[0];
            }
            set => this.SetProperty(beforeDisconnectMacroDelayKey, value, AssetPropertyType.Integer);
        }

        public bool BeforeDisconnectMacroEnterAfterCommand
        {
            get
            {
                var prop = GetProperty(beforeDisconnectMacroEnterAfterCommandKey);
                return !(prop is null) && prop.BooleanValues.Length != 0 && prop.BooleanValues[0];
            }
            set => SetProperty(beforeDisconnectMacroEnterAfterCommandKey, value, AssetPropertyType.Boolean);
        }

        public string[] BeforeDisconnectMacros
        {
            get
            {
                var prop = GetProperty(beforeDisconnectMacrosKey);
                return prop is null || prop.StringValues.Length == 0 ? new string[0] : prop.StringValues;
            }
            set => SetProperty(beforeDisconnectMacrosKey, value, AssetPropertyType.String);
        }

        public TerminalBellMode BellMode
        {
            get
            {
                var prop = GetProperty(bellModeKey);
                return prop is null || prop.IntegerValues.Length == 0 ? TerminalBellMode.Default : (TerminalBellMode)(int)prop.IntegerValues[0];
            }
            set => this.SetProperty(bellModeKey, value, AssetPropertyType.TerminalBellMode);
        }

        public bool CloseOnDisconnect
        {
            get
            {
                var prop = GetProperty(closeOnDisconnectKey);
                return !(prop is null) && prop.BooleanValues.Length != 0 && prop.BooleanValues[0];
            }
            set => SetProperty(closeOnDisconnectKey, value, AssetPropertyType.Boolean);
        }

        public TerminalCursorBlink CursorBlink
        {
            get
            {
                var prop = GetProperty(cursorBlinkKey);
                return prop is null || prop.IntegerValues.Length == 0 ? TerminalCursorBlink.Default : (TerminalCursorBlink)(int)prop.IntegerValues[0];
            }
            set => this.SetProperty(cursorBlinkKey, value, AssetPropertyType.TerminalCursorBlink);
        }

        public TerminalCursorKeyMode CursorKeyMode
        {
            get
            {
                var prop = GetProperty(cursorKeyModeKey);
                return prop is null || prop.IntegerValues.Length == 0 ? TerminalCursorKeyMode.Default : (TerminalCursorKeyMode)(int)prop.IntegerValues[0];
            }
            set => this.SetProperty(cursorKeyModeKey, value, AssetPropertyType.TerminalCursorKeyMode);
        }

        public TerminalCursorType CursorType
        {
            get
            {
                var prop = GetProperty(cursorTypeKey);
                return prop is null || prop.IntegerValues.Length == 0 ? TerminalCursorType.Default : (TerminalCursorType)(int)prop.IntegerValues[0];
            }
            set => this.SetProperty(cursorTypeKey, value, AssetPropertyType.TerminalCursorType);
        }

        public DefaultBoolean DisableKeypadMode
        {
            get
            {
                var prop = GetProperty(disableKeypadModeKey);
                // Uses DefaultBoolean instead of bool, so an unset property reads as
                // DefaultBoolean.Default rather than as one of the explicit choices.
                return prop is null || prop.IntegerValues.Length == 0 ? DefaultBoolean.Default : (DefaultBoolean)(int)prop.IntegerValues[0];
            }
            set => this.SetProperty(disableKeypadModeKey, value, AssetPropertyType.DefaultBoolean);
        }

        public string DoubleClickDelimiters
        {
            get
            {
                var prop = GetProperty(doubleClickDelimitersKey);
                // Only StringValues[0] is returned and any further elements are ignored. An absent
                // or empty property reads as string.Empty.
                return prop is null || prop.StringValues.Length == 0 ? string.Empty : prop.StringValues[0];
            }
            set => SetProperty(doubleClickDelimitersKey, value, AssetPropertyType.String);
        }

        public bool EnableLogging
        {
            get
            {
                var prop = GetProperty(enableLoggingKey);
                return !(prop is null) && prop.BooleanValues.Length != 0 && prop.BooleanValues[0];
            }
            set => SetProperty(enableLoggingKey, value, AssetPropertyType.Boolean);
        }

        public bool EnableTCPKeepalives
        {
            get
            {
                var prop = GetProperty(enableTCPKeepalivesKey);
                return !(prop is null) && prop.BooleanValues.Length != 0 && prop.BooleanValues[0];
            }
            set => SetProperty(enableTCPKeepalivesKey, value, AssetPropertyType.Boolean);
        }

        /// <summary>
        /// Inside this class the simple name Encoding binds to this property rather than to
        /// System.Text.Encoding, so that type would need its full name here.
        /// </summary>
        public TerminalEncoding Encoding
        {
            get
            {
                var prop = GetProperty(encodingKey);
                return prop is null || prop.IntegerValues.Length == 0 ? TerminalEncoding.Default : (TerminalEncoding)(int)prop.IntegerValues[0];
            }
            set => this.SetProperty(encodingKey, value, AssetPropertyType.TerminalEncoding);
        }

        public TerminalFontMode FontMode
        {
            get
            {
                var prop = GetProperty(fontModeKey);
                return prop is null || prop.IntegerValues.Length == 0 ? TerminalFontMode.Default : (TerminalFontMode)(int)prop.IntegerValues[0];
            }
            set => this.SetProperty(fontModeKey, value, AssetPropertyType.TerminalFontMode);
        }

        public bool ForceNonDestructiveBackspace
        {
            get
            {
                var prop = GetProperty(forceNonDestructiveBackspaceKey);
                return !(prop is null) && prop.BooleanValues.Length != 0 && prop.BooleanValues[0];
            }
            set => SetProperty(forceNonDestructiveBackspaceKey, value, AssetPropertyType.Boolean);
        }

        public TerminalFunctionKeysMode FunctionKeysMode
        {
            get
            {
                var prop = GetProperty(functionKeysModeKey);
                return prop is null || prop.IntegerValues.Length == 0 ? TerminalFunctionKeysMode.Default : (TerminalFunctionKeysMode)(int)prop.IntegerValues[0];
            }
            set => this.SetProperty(functionKeysModeKey, value, AssetPropertyType.TerminalFunctionKeysMode);
        }

        public bool GssApiAuthentication
        {
            get
            {
                var prop = GetProperty(gssApiAuthenticationKey);
                return !(prop is null) && prop.BooleanValues.Length != 0 && prop.BooleanValues[0];
            }
            set => SetProperty(gssApiAuthenticationKey, value, AssetPropertyType.Boolean);
        }

        public TerminalHomeEndKeyMode HomeEndKeyMode
        {
            get
            {
                var prop = GetProperty(homeEndKeyModeKey);
                return prop is null || prop.IntegerValues.Length == 0 ? TerminalHomeEndKeyMode.Default : (TerminalHomeEndKeyMode)(int)prop.IntegerValues[0];
            }
            set => this.SetProperty(homeEndKeyModeKey, value, AssetPropertyType.TerminalHomeEndKeyMode);
        }

        public string Host
        {
            get
            {
                var prop = GetProperty(hostKey);
                // Feeds SshSettings.Hostname in ToLauncherModel. An entry with no host produces an
                // empty Hostname there instead of a null.
                return prop is null || prop.StringValues.Length == 0 ? string.Empty : prop.StringValues[0];
            }
            set => SetProperty(hostKey, value, AssetPropertyType.String);
        }

        public int HostPort
        {
            get
            {
                var prop = GetProperty(hostPortKey);
                // An unset port reads as 0 and goes unchanged to SshSettings.Port. This model
                // substitutes no port number of its own.
                return prop is null || prop.IntegerValues.Length == 0 ? 0 : (int)prop.IntegerValues[0];
            }
            set => this.SetProperty(hostPortKey, value, AssetPropertyType.Integer);
        }

        public bool ImplicitCRinLF
        {
            get
            {
                var prop = GetProperty(implicitCRinLFKey);
                return !(prop is null) && prop.BooleanValues.Length != 0 && prop.BooleanValues[0];
            }
            set => SetProperty(implicitCRinLFKey, value, AssetPropertyType.Boolean);
        }

        public bool ImplicitLFinCR
        {
            get
            {
                var prop = GetProperty(implicitLFinCRKey);
                return !(prop is null) && prop.BooleanValues.Length != 0 && prop.BooleanValues[0];
            }
            set => SetProperty(implicitLFinCRKey, value, AssetPropertyType.Boolean);
        }

        public TerminalKeypadMode InitialKeypadMode
        {
            get
            {
                var prop = GetProperty(initialKeypadModeKey);
                return prop is null || prop.IntegerValues.Length == 0 ? TerminalKeypadMode.Default : (TerminalKeypadMode)(int)prop.IntegerValues[0];
            }
            set => this.SetProperty(initialKeypadModeKey, value, AssetPropertyType.TerminalKeypadMode);
        }

        public InternetProtocol InternetProtocol
        {
            get
            {
                var prop = GetProperty(internetProtocolKey);
                // Reads InternetProtocol.Default when unset. ToLauncherModel then sends Default
                // through Convert's default branch, so an unset entry ends up as
                // TerminalInternetProtocol.IPv4.
                return prop is null || prop.IntegerValues.Length == 0 ? InternetProtocol.Default : (InternetProtocol)(int)prop.IntegerValues[0];
            }
            set => this.SetProperty(internetProtocolKey, value, AssetPropertyType.InternetProtocol);
        }

        public TerminalLocalEcho LocalEcho
        {
            get
            {
                var prop = GetProperty(localEchoKey);
                return prop is null || prop.IntegerValues.Length == 0 ? TerminalLocalEcho.Default : (TerminalLocalEcho)(int)prop.IntegerValues[0];
            }
            set => this.SetProperty(localEchoKey, value, AssetPropertyType.TerminalLocalEcho);
        }

        public TerminalLogMode LogMode
        {
            get
            {
                var prop = GetProperty(logModeKey);
                // Unlike most enum getters here, the fallback is
                // TerminalLogMode.AllPrintableOutput rather than a Default member. Changing it
                // alters every entry that never stored a log mode.
                return prop is null || prop.IntegerValues.Length == 0 ? TerminalLogMode.AllPrintableOutput : (TerminalLogMode)(int)prop.IntegerValues[0];
            }
            set => this.SetProperty(logModeKey, value, AssetPropertyType.TerminalLogMode);
        }

        public TerminalLogOverwriteMode LogOverwriteMode
        {
            get
            {
                var prop = GetProperty(logOverwriteModeKey);
                return prop is null || prop.IntegerValues.Length == 0 ? TerminalLogOverwriteMode.Default : (TerminalLogOverwriteMode)(int)prop.IntegerValues[0];
            }
            set => this.SetProperty(logOverwriteModeKey, value, AssetPropertyType.TerminalLogOverwriteMode);
        }

        public string LogPath
        {
            get
            {
                var prop = GetProperty(logPathKey);
                return prop is null || prop.StringValues.Length == 0 ? string.Empty : prop.StringValues[0];
            }
            set => SetProperty(logPathKey, value, AssetPropertyType.String);
        }

        public int MaxScrollbackLines
        {
            get
            {
                var prop = GetProperty(maxScrollbackLinesKey);
                return prop is null || prop.IntegerValues.Length == 0 ? 0 : (int)prop.IntegerValues[0];
            }
            set => this.SetProperty(maxScrollbackLinesKey, value, AssetPropertyType.Integer);
        }

        public TerminalMouseClickMode MouseClickMode
        {
            get
            {
                var prop = GetProperty(mouseClickModeKey);
                return prop is null || prop.IntegerValues.Length == 0 ? TerminalMouseClickMode.Default : (TerminalMouseClickMode)(int)prop.IntegerValues[0];
            }
            set => this.SetProperty(mouseClickModeKey, value, AssetPropertyType.TerminalMouseClickMode);
        }

        public string OverrideTerminalName
        {
            get
            {
                var prop = GetProperty(overrideTerminalNameKey);
                return prop is null || prop.StringValues.Length == 0 ? string.Empty : prop.StringValues[0];
            }
            set => SetProperty(overrideTerminalNameKey, value, AssetPropertyType.String);
        }

        public string PrivateKeyConnectionID
        {
            get
            {
                var prop = GetProperty(privateKeyConnectionIDKey);
                return prop is null || prop.StringValues.Length == 0 ? string.Empty : prop.StringValues[0];
            }
            set => SetProperty(privateKeyConnectionIDKey, value, AssetPropertyType.String);
        }

        public string PrivateKeyData
        {
            get
            {
                var prop = GetProperty(privateKeyDataKey);
                // Returned as a plain string. ToLauncherModel wraps it with
                // SecureStringHelper.FromString, so an absent value reaches that call as
                // string.Empty.
                return prop is null || prop.StringValues.Length == 0 ? string.Empty : prop.StringValues[0];
            }
            set => SetProperty(privateKeyDataKey, value, AssetPropertyType.String);
        }

        public string PrivateKeyFileName
        {
            get
            {
                var prop = GetProperty(privateKeyFileNameKey);
                return prop is null || prop.StringValues.Length == 0 ? string.Empty : prop.StringValues[0];
            }
            set => SetProperty(privateKeyFileNameKey, value, AssetPropertyType.String);
        }

        public string PrivateKeyPassPhrase
        {
            get
            {
                var prop = GetProperty(privateKeyPassPhraseKey);
                // Assigned to SshSettings.PrivateKeyPassphrase, which is spelled with a lowercase
                // p in phrase, unlike this property's PassPhrase; search for both when tracing it.
                return prop is null || prop.StringValues.Length == 0 ? string.Empty : prop.StringValues[0];
            }
            set => SetProperty(privateKeyPassPhraseKey, value, AssetPropertyType.String);
        }

        public bool PrivateKeyPromptForPassPhrase
        {
            get
            {
                var prop = GetProperty(privateKeyPromptForPassPhraseKey);
                return !(prop is null) && prop.BooleanValues.Length != 0 && prop.BooleanValues[0];
            }
            set => SetProperty(privateKeyPromptForPassPhraseKey, value, AssetPropertyType.Boolean);
        }

        public PrivateKeyType PrivateKeyType
        {
            get
            {
                var prop = GetProperty(privateKeyTypeKey);
                // Falls back to PrivateKeyType.NoKey rather than a Default member when the entry
                // holds no key type.
                return prop is null || prop.IntegerValues.Length == 0 ? PrivateKeyType.NoKey : (PrivateKeyType)(int)prop.IntegerValues[0];
            }
            set => this.SetProperty(privateKeyTypeKey, value, AssetPropertyType.PrivateKeyType);
        }

        public TelnetTerminalDnsLookupType ProxyDnsLookupType
        {
            get
            {
                var prop = GetProperty(proxyDnsLookupTypeKey);
                // Falls back to Automatic, which Convert also returns for Automatic and for any
                // number matching no member. Unset and out-of-range values therefore both reach
                // SshSettings as TerminalDnsLookupType.Automatic.
                return prop is null || prop.IntegerValues.Length == 0 ? TelnetTerminalDnsLookupType.Automatic : (TelnetTerminalDnsLookupType)(int)prop.IntegerValues[0];
            }
            set => this.SetProperty(proxyDnsLookupTypeKey, value, AssetPropertyType.TelnetTerminalDnsLookupType);
        }

        public string ProxyExcludedHosts
        {
            get
            {
                var prop = GetProperty(proxyExcludedHostsKey);
                return prop is null || prop.StringValues.Length == 0 ? string.Empty : prop.StringValues[0];
            }
            set => SetProperty(proxyExcludedHostsKey, value, AssetPropertyType.String);
        }

        public string ProxyHost
        {
            get
            {
                var prop = GetProperty(proxyHostKey);
                return prop is null || prop.StringValues.Length == 0 ? string.Empty : prop.StringValues[0];
            }
            set => SetProperty(proxyHostKey, value, AssetPropertyType.String);
        }

        public int ProxyHostPort
        {
            get
            {
                var prop = GetProperty(proxyHostPortKey);
                return prop is null || prop.IntegerValues.Length == 0 ? 0 : (int)prop.IntegerValues[0];
            }
            set => this.SetProperty(proxyHostPortKey, value, AssetPropertyType.Integer);
        }

        public bool ProxyLocalHostConnections
        {
            get
            {
                var prop = GetProperty(proxyLocalHostConnectionsKey);
                return !(prop is null) && prop.BooleanValues.Length != 0 && prop.BooleanValues[0];
            }
            set => SetProperty(proxyLocalHostConnectionsKey, value, AssetPropertyType.Boolean);
        }

        public ProxyMode ProxyMode
        {
            get
            {
                var prop = GetProperty(proxyModeKey);
                // Falls back to ProxyMode.None when unset.
                return prop is null || prop.IntegerValues.Length == 0 ? ProxyMode.None : (ProxyMode)(int)prop.IntegerValues[0];
            }
            set => this.SetProperty(proxyModeKey, value, AssetPropertyType.ProxyMode);
        }

        public string Proxypassword
        {
            get
            {
                var prop = GetProperty(proxypasswordKey);
                // Read as plain text here and wrapped by SecureStringHelper.FromString when copied
                // to SshSettings.ProxyPassword.
                return prop is null || prop.StringValues.Length == 0 ? string.Empty : prop.StringValues[0];
            }
            set => SetProperty(proxypasswordKey, value, AssetPropertyType.String);
        }

        public string ProxyTelnetCommand
        {
            get
            {
                var prop = GetProperty(proxyTelnetCommandKey);
                return prop is null || prop.StringValues.Length == 0 ? string.Empty : prop.StringValues[0];
            }
            set => SetProperty(proxyTelnetCommandKey, value, AssetPropertyType.String);
        }

        public TelnetTerminalProxyType ProxyType
        {
            get
            {
                var prop = GetProperty(proxyTypeKey);
                // An unset value reads as TelnetTerminalProxyType.None, which Convert maps to
                // TerminalProxyType.None. A stored number outside the listed members passes
                // through the cast unchanged and lands in Convert's default branch instead.
                return prop is null || prop.IntegerValues.Length == 0 ? TelnetTerminalProxyType.None : (TelnetTerminalProxyType)(int)prop.IntegerValues[0];
            }
            set => this.SetProperty(proxyTypeKey, value, AssetPropertyType.TelnetTerminalProxyType);
        }

        public string ProxyUserName
        {
            get
            {
                var prop = GetProperty(proxyUserNameKey);
                return prop is null || prop.StringValues.Length == 0 ? string.Empty : prop.StringValues[0];
            }
            set => SetProperty(proxyUserNameKey, value, AssetPropertyType.String);
        }

        public string RemoteCommand
        {
            get
            {
                var prop = GetProperty(remoteCommandKey);
                return prop is null || prop.StringValues.Length == 0 ? string.Empty : prop.StringValues[0];
            }
            set => SetProperty(remoteCommandKey, value, AssetPropertyType.String);
        }

        public string SSHGatewayCredentialConnectionID
        {
            get
            {
                var prop = GetProperty(sshGatewayCredentialConnectionIDKey);
                return prop is null || prop.StringValues.Length == 0 ? string.Empty : prop.StringValues[0];
            }
            set => SetProperty(sshGatewayCredentialConnectionIDKey, value, AssetPropertyType.String);
        }

        public ToolCredentialSource SSHGatewayCredentialSource
        {
            get
            {
                var prop = GetProperty(sshGatewayCredentialSourceKey);
                // Falls back to ToolCredentialSource.None when the entry has no source stored.
                return prop is null || prop.IntegerValues.Length == 0 ? ToolCredentialSource.None : (ToolCredentialSource)(int)prop.IntegerValues[0];
            }
            set => this.SetProperty(sshGatewayCredentialSourceKey, value, AssetPropertyType.ToolCredentialSource);
        }

        public string SSHGatewayHost
        {
            get
            {
                var prop = GetProperty(sshGatewayHostKey);
                return prop is null || prop.StringValues.Length == 0 ? string.Empty : prop.StringValues[0];
            }
            set => SetProperty(sshGatewayHostKey, value, AssetPropertyType.String);
        }

        public string SSHGatewayPassword
        {
            get
            {
                var prop = GetProperty(sshGatewayPasswordKey);
                // Copied into SshSettings.PasswordOverSsh only inside the UseSSHGateway block.
                // When that flag reads false, the stored value stays in the entry.
                return prop is null || prop.StringValues.Length == 0 ? string.Empty : prop.StringValues[0];
            }
            set => SetProperty(sshGatewayPasswordKey, value, AssetPropertyType.String);
        }

        public int SSHGatewayPort
        {
            get
            {
                var prop = GetProperty(sshGatewayPortKey);
                // Reads as 0 when unset and is passed as PortOverSsh without substitution, just
                // like HostPort.
                return prop is null || prop.IntegerValues.Length == 0 ? 0 : (int)prop.IntegerValues[0];
            }
            set => this.SetProperty(sshGatewayPortKey, value, AssetPropertyType.Integer);
        }

        public string SSHGatewayPrivateKeyConnectionID
        {
            get
            {
                var prop = GetProperty(sshGatewayPrivateKeyConnectionIDKey);
                return prop is null || prop.StringValues.Length == 0 ? string.Empty : prop.StringValues[0];
            }
            set => SetProperty(sshGatewayPrivateKeyConnectionIDKey, value, AssetPropertyType.String);
        }

        public string SSHGatewayPrivateKeyData
        {
            get
            {
                var prop = GetProperty(sshGatewayPrivateKeyDataKey);
                return prop is null || prop.StringValues.Length == 0 ? string.Empty : prop.StringValues[0];
            }
            set => SetProperty(sshGatewayPrivateKeyDataKey, value, AssetPropertyType.String);
        }

        public string SSHGatewayPrivateKeyFileName
        {
            get
            {
                var prop = GetProperty(sshGatewayPrivateKeyFileNameKey);
                return prop is null || prop.StringValues.Length == 0 ? string.Empty : prop.StringValues[0];
            }
            set => SetProperty(sshGatewayPrivateKeyFileNameKey, value, AssetPropertyType.String);
        }

        public string SSHGatewayPrivateKeyPassPhrase
        {
            get
            {
                var prop = GetProperty(sshGatewayPrivateKeyPassPhraseKey);
                return prop is null || prop.StringValues.Length == 0 ? string.Empty : prop.StringValues[0];
            }
            set => SetProperty(sshGatewayPrivateKeyPassPhraseKey, value, AssetPropertyType.String);
        }

        public bool SSHGatewayPrivateKeyPromptForPassPhrase
        {
            get
            {
                var prop = GetProperty(sshGatewayPrivateKeyPromptForPassPhraseKey);
                return !(prop is null) && prop.BooleanValues.Length != 0 && prop.BooleanValues[0];
            }
            set => SetProperty(sshGatewayPrivateKeyPromptForPassPhraseKey, value, AssetPropertyType.Boolean);
        }

        public PrivateKeyType SSHGatewayPrivateKeyType
        {
            get
            {
                var prop = GetProperty(sshGatewayPrivateKeyTypeKey);
                // Read from its own key, independent of PrivateKeyType, with the same NoKey
                // fallback.
                return prop is null || prop.IntegerValues.Length == 0 ? PrivateKeyType.NoKey : (PrivateKeyType)(int)prop.IntegerValues[0];
            }
            set => this.SetProperty(sshGatewayPrivateKeyTypeKey, value, AssetPropertyType.PrivateKeyType);
        }

        public string SSHGatewayUsername
        {
            get
            {
                var prop = GetProperty(sshGatewayUsernameKey);
                return prop is null || prop.StringValues.Length == 0 ? string.Empty : prop.StringValues[0];
            }
            set => SetProperty(sshGatewayUsernameKey, value, AssetPropertyType.String);
        }

        public int TCPKeepaliveInterval
        {
            get
            {
                var prop = GetProperty(tcpKeepaliveIntervalKey);
                // Copied to SshSettings separately from EnableTCPKeepalives. Both are passed as
                // read, so an interval can be present while keepalives read as false.
                return prop is null || prop.IntegerValues.Length == 0 ? 0 : (int)prop.IntegerValues[0];
            }
            set => this.SetProperty(tcpKeepaliveIntervalKey, value, AssetPropertyType.Integer);
        }

        public bool TryAgent
        {
            get
            {
                var prop = GetProperty(tryAgentKey);
                // Reaches SshSettings under the different name UseAgent.
                return !(prop is null) && prop.BooleanValues.Length != 0 && prop.BooleanValues[0];
            }
            set => SetProperty(tryAgentKey, value, AssetPropertyType.Boolean);
        }

        public bool UseSSHGateway
        {
            get
            {
                var prop = GetProperty(useSSHGatewayKey);
                // Gates the gateway block in ToLauncherModel. When it reads false, none of the
                // SSHGateway properties are copied, whatever values they hold.
                return !(prop is null) && prop.BooleanValues.Length != 0 && prop.BooleanValues[0];
            }
            set => SetProperty(useSSHGatewayKey, value, AssetPropertyType.Boolean);
        }

        public bool UseX11Forwarding
        {
            get
            {
                var prop = GetProperty(useX11ForwardingKey);
                return !(prop is null) && prop.BooleanValues.Length != 0 && prop.BooleanValues[0];
            }
            set => SetProperty(useX11ForwardingKey, value, AssetPropertyType.Boolean);
        }

        public bool Verbose
        {
            get
            {
                var prop = GetProperty(verboseKey);
                return !(prop is null) && prop.BooleanValues.Length != 0 && prop.BooleanValues[0];
            }
            set => SetProperty(verboseKey, value, AssetPropertyType.Boolean);
        }

        public string X11AuthorityFilePath
        {
            get
            {
                var prop = GetProperty(x11AuthorityFilePathKey);
                // Handed to SshSettings.X11AuthorityFile under a shorter name; an unset path
                // arrives as string.Empty.
                return prop is null || prop.StringValues.Length == 0 ? string.Empty : prop.StringValues[0];
            }
            set => SetProperty(x11AuthorityFilePathKey, value, AssetPropertyType.String);
        }

        public string X11DisplayLocation
        {
            get
            {
                var prop = GetProperty(x11DisplayLocationKey);
                return prop is null || prop.StringValues.Length == 0 ? string.Empty : prop.StringValues[0];
            }
            set => SetProperty(x11DisplayLocationKey, value, AssetPropertyType.String);
        }

        public X11AuthenticationProtocol X11Protocol
        {
            get
            {
                var prop = GetProperty(x11ProtocolKey);
                // Falls back to X11AuthenticationProtocol.Default when unset.
                return prop is null || prop.IntegerValues.Length == 0 ? X11AuthenticationProtocol.Default : (X11AuthenticationProtocol)(int)prop.IntegerValues[0];
            }
            set => this.SetProperty(x11ProtocolKey, value, AssetPropertyType.X11AuthenticationProtocol);
        }
        #endregion

        /// <summary>
        /// Builds the SshSettings in two steps: an object initializer for the fields every session
        /// gets, then an optional gateway block. A property affects the returned settings only if
        /// it is assigned in one of these two places.
        /// </summary>
        public override SessionSettings ToLauncherModel()
        {
            // Each getter runs once here, so an entry with nothing stored yields an empty
            // Hostname, Port 0, false for the boolean flags and the enum fallbacks mapped by
            // Convert. Credentials supplies the username and password, and each secret passes
            // through SecureStringHelper.FromString before assignment.
            var settings = new SshSettings()
            {
                // Common fields
                Hostname                            = this.Host,
                Username                            = Credentials.Username,
                PromptForPassword                   = this.AlwaysAskForPassword,
                Password                            = SecureStringHelper.FromString(Credentials.Password),
                AfterConnectMacroDelay              = this.AfterConnectMacroDelay,
                AfterConnectMacroEnterAfterCommand  = this.AfterConnectMacroEnterAfterCommand,
                AfterConnectMacros                  = this.AfterConnectMacros,
                AllowAgentForwarding                = this.AllowAgentForwarding,
                BeforeDisconnectMacroDelay          = this.BeforeDisconnectMacroDelay,
                BeforeDisconnectMacroEnterAfterCommand = this.BeforeDisconnectMacroEnterAfterCommand,
                BeforeDisconnectMacros              = this.BeforeDisconnectMacros,
                EnableTCPKeepalives                 = this.EnableTCPKeepalives,
                PrivateKeyData                      = SecureStringHelper.FromString(this.PrivateKeyData),
                PrivateKeyPassphrase                = SecureStringHelper.FromString(this.PrivateKeyPassPhrase),
                TCPKeepaliveInterval                = this.TCPKeepaliveInterval,
                UseAgent                            = this.TryAgent,
                X11AuthorityFile                    = this.X11AuthorityFilePath,
                X11Display                          = this.X11DisplayLocation,
                X11Forwarding                       = this.UseX11Forwarding,
                InternetProtocol                    = Convert(this.InternetProtocol),
                Port                                = this.HostPort,
                ProxyConnectCommand                 = this.ProxyTelnetCommand,
                ProxyDnsLookup                      = Convert(this.ProxyDnsLookupType),
                ProxyExclusion                      = this.ProxyExcludedHosts,
                ProxyHost                           = this.ProxyHost,
                ProxyIncludeLocal                   = this.ProxyLocalHostConnections,
                ProxyPassword                       = SecureStringHelper.FromString(this.Proxypassword),
                ProxyPort                           = this.ProxyHostPort,
                ProxyType                           = Convert(this.ProxyType),
                ProxyUsername                       = this.ProxyUserName,
                Verbose                             = this.Verbose
            };

            // SSH Gateway/jump
            if (this.UseSSHGateway)
            {
                // The gateway host, port, username and secrets are assigned after construction and
                // only when UseSSHGateway is true. Otherwise these SshSettings members are never
                // assigned by this method.
                settings.HostOverSsh                = this.SSHGatewayHost;
                // The gateway password and both gateway key values are wrapped with
                // SecureStringHelper.FromString in the same way as the direct-connection secrets
                // above.
                settings.PasswordOverSsh            = SecureStringHelper.FromString(this.SSHGatewayPassword);
                settings.PortOverSsh                = this.SSHGatewayPort;
                settings.PrivateKeyDataOverSsh      = SecureStringHelper.FromString(this.SSHGatewayPrivateKeyData);
                settings.PrivateKeyPassphraseOverSsh= SecureStringHelper.FromString(this.SSHGatewayPrivateKeyPassPhrase);
                settings.UsernameOverSsh            = this.SSHGatewayUsername;
            }

            // Returned as the SessionSettings base type required by the override, though the
            // object is always an SshSettings built above.
            return settings;
        }

        /// <summary>
        /// One of three Convert overloads, chosen by argument type at compile time. IPv4 and IPv6
        /// map by name; every other value, including InternetProtocol.Default, takes the default
        /// branch.
        /// </summary>
        private static TerminalInternetProtocol Convert(InternetProtocol internetProtocol)
        {
            switch (internetProtocol)
            {
                case InternetProtocol.IPv4: return TerminalInternetProtocol.IPv4;
                case InternetProtocol.IPv6: return TerminalInternetProtocol.IPv6;
                // For example, an unset entry reads InternetProtocol.Default, which matches
                // neither case and returns IPv4 here.
                default: return TerminalInternetProtocol.IPv4;
            }
        }

        /// <summary>
        /// Maps the stored DNS lookup choice onto the launcher's enum. No and Yes map by name.
        /// </summary>
        private static TerminalDnsLookupType Convert(TelnetTerminalDnsLookupType dnsLookupType)
        {
            switch (dnsLookupType)
            {
                case TelnetTerminalDnsLookupType.No: return TerminalDnsLookupType.No;
                case TelnetTerminalDnsLookupType.Yes: return TerminalDnsLookupType.Yes;
                // The Automatic label is stacked on default, so Automatic and any unlisted number
                // share the single Automatic return.
                case TelnetTerminalDnsLookupType.Automatic:
                default: return TerminalDnsLookupType.Automatic;
            }
        }

        /// <summary>
        /// The six listed members map by name to TerminalProxyType.
        /// </summary>
        private static TerminalProxyType Convert(TelnetTerminalProxyType proxyType)
        {
            switch (proxyType)
            {
                case TelnetTerminalProxyType.None: return TerminalProxyType.None;
                case TelnetTerminalProxyType.Http: return TerminalProxyType.Http;
                case TelnetTerminalProxyType.Local: return TerminalProxyType.Local;
                case TelnetTerminalProxyType.Socks4: return TerminalProxyType.Socks4;
                case TelnetTerminalProxyType.Socks5: return TerminalProxyType.Socks5;
                case TelnetTerminalProxyType.Telnet: return TerminalProxyType.Telnet;
                // Any value not matched above, such as a number outside the enum's members cast in
                // by the ProxyType getter, becomes Socks4 here, not None.
                default: return TerminalProxyType.Socks4;
            }
        }
    }
}
