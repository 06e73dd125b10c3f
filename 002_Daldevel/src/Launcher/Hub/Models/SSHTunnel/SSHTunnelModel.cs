/*
 * Wraps a stored SSH tunnel asset entry as typed properties and turns it into launcher session
 * settings. Each property reads through the base class's GetProperty using a fixed string key and
 * writes through SetProperty with a type flag. When the property or its value array is missing,
 * the getter falls back to a default: false, an empty string, zero or an enum default. The
 * port-forward entry is read once, in the constructor, from the first embedded entry of its
 * property. ToLauncherModel copies the values into an SshTunnelSettings, applying a default SSH
 * port and two private Convert helpers that map hub enums onto launcher API enums.
 */
using Daldevel.Hub;
using Daldevel.Hub.Interoperability.Common;
using System.Linq;
using Daldevel.Launcher.Api;
using Daldevel.Launcher.Hub.Attributes;

namespace Daldevel.Launcher.Hub.Models.SSHTunnel
{

    /// <summary>
    /// Pairs this model with the "!SshTunnel" entry key and SessionType.SshTunnel, the same session
    /// type ToLauncherModel produces settings for.
    /// </summary>
    [EntryDefinitionKey("!SshTunnel", SessionType.SshTunnel)]
    public class SSHTunnelModel : BaseHubModel
    {
        /// <summary>
        /// Assigned only in the constructor and held for the model's lifetime. It stays null when
        /// the entry has no port-forward property or that property has no entries.
        /// </summary>
        private readonly PortForwardModel portForward = null;
        /// <summary>
        /// Each key is the name passed to GetProperty and SetProperty, so changing a key string
        /// changes which stored property the matching accessor reads and writes.
        /// </summary>
        private readonly string allowAgentForwardingKey = @"!AllowAgentForwa";
        private readonly string alwaysAcceptFingerprintDefaultBooleanKey = @"!AlwaysAcceptFin";
        private readonly string alwaysAskForPasswordKey = @"!AlwaysAskForPas";
        private readonly string disconnectActionKey = @"!DcAction";
        private readonly string enableLoggingKey = @"!EnableLogging";
        private readonly string enableTCPKeepalivesKey = @"!EnableTCPKeepal";
        private readonly string gssApiAuthenticationKey = @"!GssApiAuthentic";
        private readonly string hideOnConnectKey = @"!HideOnCon";
        private readonly string hostKey = @"!Host";
        private readonly string hostPortKey = @"!HostPort";
        private readonly string internetProtocolKey = @"!InternetProtoco";
        private readonly string logPathKey = @"!LogPath";
        private readonly string noShellKey = @"!NoShell";
        private readonly string portForwardKey = @"!PortForward";
        private readonly string privateKeyConnectionIDKey = @"!PKConID";
        private readonly string privateKeyDataKey = @"!PKData";
        private readonly string privateKeyFileNameKey = @"!PKFileName";
        private readonly string privateKeyPassPhraseKey = @"!PKPP";
        private readonly string privateKeyPromptForPassPhraseKey = @"!PKPromptForPP";
        private readonly string privateKeyTypeKey = @"!PKType";
        private readonly string reconnectDelayKey = @"!ReconnectDelay";
        private readonly string showLogsKey = @"!ShowLogs";
        private readonly string tcpKeepaliveIntervalKey = @"!TCPKeepaliveInt";
        private readonly string tryAgentKey = @"!TryAgent";
        private readonly string verboseKey = @"!Verbose";


        /// <summary>
        /// The base constructor runs first, so GetProperty can already see the entry's properties
        /// when the port forward is resolved here.
        /// </summary>
        public SSHTunnelModel(AssetEntry entry) : base(entry)
        {
            AssetProperty portForwardProp = GetProperty(portForwardKey);

            // Both checks matter: a missing property gives null, and an empty Entries array would
            // make First() throw. If the property holds several entries, only the first becomes a
            // PortForwardModel.
            portForward = portForwardProp != null && portForwardProp.Entries.Length > 0
                ? new PortForwardModel(portForwardProp.Entries.First().EmbeddedEntry)
                : null;
        }

        public bool AllowAgentForwarding
        {
            // All boolean properties in this class share this getter shape.
            get
            {
                // Returns true only when the property exists, has at least one boolean value and
                // the first is true. A missing property, an empty array and a stored false all
                // give false, so callers can't tell "unset" from "false".
                AssetProperty prop = GetProperty(allowAgentForwardingKey);
                return ((prop != null) && (prop.BooleanValues.Length > 0) && (prop.BooleanValues.First()));
            }
            set
            {
                // Tagged as Boolean so the stored value is later read back through BooleanValues,
                // the array this property's getter checks.
                SetProperty(allowAgentForwardingKey, value, AssetPropertyType.Boolean);
            }
        }

        public DefaultBoolean AlwaysAcceptFingerprintDefaultBoolean
        {
            get
            {
                AssetProperty prop = GetProperty(alwaysAcceptFingerprintDefaultBooleanKey);
                // The first stored integer is cast straight to DefaultBoolean with no range check,
                // so an integer outside the named values comes back as an unnamed enum value
                // rather than Default.
                return ((prop != null) && (prop.IntegerValues.Length > 0) ? (DefaultBoolean)prop.IntegerValues.First() : DefaultBoolean.Default);
            }
            set
            {
                // The combined flags mark the value as an integer, an enumeration and specifically
                // a DefaultBoolean. Enum getters read from IntegerValues, so an enum written here
                // is read back from that array.
                SetProperty(alwaysAcceptFingerprintDefaultBooleanKey, value, AssetPropertyType.Integer | AssetPropertyType.Enumeration | AssetPropertyType.DefaultBoolean);
            }
        }

        public bool AlwaysAskForPassword
        {
            get
            {
                AssetProperty prop = GetProperty(alwaysAskForPasswordKey);
                return ((prop != null) && (prop.BooleanValues.Length > 0) && (prop.BooleanValues.First()));
            }
            set
            {
                SetProperty(alwaysAskForPasswordKey, value, AssetPropertyType.Boolean);
            }
        }

        public Daldevel.Hub.TerminalDisconnectAction DisconnectAction
        {
            get
            {
                AssetProperty prop = GetProperty(disconnectActionKey);
                // Falls back to TerminalDisconnectAction.Default when unset. ToLauncherModel's
                // Convert turns Default, like any unlisted value, into Close.
                return ((prop != null) && (prop.IntegerValues.Length > 0) ? (Daldevel.Hub.TerminalDisconnectAction)prop.IntegerValues.First() : Daldevel.Hub.TerminalDisconnectAction.Default);
            }
            set
            {
                SetProperty(disconnectActionKey, value, AssetPropertyType.Integer | AssetPropertyType.Enumeration | AssetPropertyType.TerminalDisconnectAction);
            }
        }

        public bool EnableLogging
        {
            get
            {
                AssetProperty prop = GetProperty(enableLoggingKey);
                return ((prop != null) && (prop.BooleanValues.Length > 0) && (prop.BooleanValues.First()));
            }
            set
            {
                SetProperty(enableLoggingKey, value, AssetPropertyType.Boolean);
            }
        }

        public bool EnableTCPKeepalives
        {
            get
            {
                AssetProperty prop = GetProperty(enableTCPKeepalivesKey);
                return ((prop != null) && (prop.BooleanValues.Length > 0) && (prop.BooleanValues.First()));
            }
            set
            {
                SetProperty(enableTCPKeepalivesKey, value, AssetPropertyType.Boolean);
            }
        }

        public bool GssApiAuthentication
        {
            get
            {
                AssetProperty prop = GetProperty(gssApiAuthenticationKey);
                return ((prop != null) && (prop.BooleanValues.Length > 0) && (prop.BooleanValues.First()));
            }
            set
            {
                SetProperty(gssApiAuthenticationKey, value, AssetPropertyType.Boolean);
            }
        }

        public bool HideOnConnect
        {
            get
            {
                AssetProperty prop = GetProperty(hideOnConnectKey);
                return ((prop != null) && (prop.BooleanValues.Length > 0) && (prop.BooleanValues.First()));
            }
            set
            {
                SetProperty(hideOnConnectKey, value, AssetPropertyType.Boolean);
            }
        }

        public string Host
        {
            get
            {
                AssetProperty prop = GetProperty(hostKey);
                // An unset host yields an empty string, not null, and ToLauncherModel passes that
                // string on as the hostname unchanged.
                return ((prop != null) && (prop.StringValues.Length > 0)) ? prop.StringValues.First() : string.Empty;
            }
            set
            {
                SetProperty(hostKey, value, AssetPropertyType.String);
            }
        }

        public int HostPort
        {
            get
            {
                AssetProperty prop = GetProperty(hostPortKey);
                // Gives 0 when no integer is stored. ToLauncherModel treats 0 as "use the standard
                // SSH port".
                return ((prop != null) && (prop.IntegerValues.Length > 0) ? (int)prop.IntegerValues.First() : default);
            }
            set
            {
                SetProperty(hostPortKey, value, AssetPropertyType.Integer);
            }
        }

        public Daldevel.Hub.InternetProtocol InternetProtocol
        {
            get
            {
                AssetProperty prop = GetProperty(internetProtocolKey);
                // Unset gives InternetProtocol.Default. Only IPv6 changes the launcher setting,
                // because Convert maps every other value to TerminalInternetProtocol.Default.
                return ((prop != null) && (prop.IntegerValues.Length > 0) ? (Daldevel.Hub.InternetProtocol)prop.IntegerValues.First() : Daldevel.Hub.InternetProtocol.Default);
            }
            set
            {
                SetProperty(internetProtocolKey, value, AssetPropertyType.Integer | AssetPropertyType.Enumeration | AssetPropertyType.InternetProtocol);
            }
        }

        public string LogPath
        {
            get
            {
                AssetProperty prop = GetProperty(logPathKey);
                return ((prop != null) && (prop.StringValues.Length > 0)) ? prop.StringValues.First() : string.Empty;
            }
            set
            {
                SetProperty(logPathKey, value, AssetPropertyType.String);
            }
        }

        public bool NoShell
        {
            get
            {
                AssetProperty prop = GetProperty(noShellKey);
                return ((prop != null) && (prop.BooleanValues.Length > 0) && (prop.BooleanValues.First()));
            }
            set
            {
                SetProperty(noShellKey, value, AssetPropertyType.Boolean);
            }
        }

        public PortForwardModel PortForward
        {
            get
            {
                // Returns the instance built in the constructor rather than reading the stored
                // property again.
                return portForward;
            }
            set
            {
                SetProperty(portForwardKey, value, null);
            }
        }

        public string PrivateKeyConnectionID
        {
            get
            {
                AssetProperty prop = GetProperty(privateKeyConnectionIDKey);
                return ((prop != null) && (prop.StringValues.Length > 0)) ? prop.StringValues.First() : string.Empty;
            }
            set
            {
                SetProperty(privateKeyConnectionIDKey, value, AssetPropertyType.String);
            }
        }

        public string PrivateKeyData
        {
            get
            {
                AssetProperty prop = GetProperty(privateKeyDataKey);
                // The key material is stored and returned as a plain string; ToLauncherModel turns
                // it into a secure string when building settings.
                return ((prop != null) && (prop.StringValues.Length > 0)) ? prop.StringValues.First() : string.Empty;
            }
            set
            {
                SetProperty(privateKeyDataKey, value, AssetPropertyType.String);
            }
        }

        public string PrivateKeyFileName
        {
            get
            {
                AssetProperty prop = GetProperty(privateKeyFileNameKey);
                return ((prop != null) && (prop.StringValues.Length > 0)) ? prop.StringValues.First() : string.Empty;
            }
            set
            {
                SetProperty(privateKeyFileNameKey, value, AssetPropertyType.String);
            }
        }

        public string PrivateKeyPassPhrase
        {
            get
            {
                AssetProperty prop = GetProperty(privateKeyPassPhraseKey);
                return ((prop != null) && (prop.StringValues.Length > 0)) ? prop.StringValues.First() : string.Empty;
            }
            set
            {
                SetProperty(privateKeyPassPhraseKey, value, AssetPropertyType.String);
            }
        }

        public bool PrivateKeyPromptForPassPhrase
        {
            get
            {
                AssetProperty prop = GetProperty(privateKeyPromptForPassPhraseKey);
                return ((prop != null) && (prop.BooleanValues.Length > 0) && (prop.BooleanValues.First()));
            }
            set
            {
                SetProperty(privateKeyPromptForPassPhraseKey, value, AssetPropertyType.Boolean);
            }
        }

        public Daldevel.Hub.PrivateKeyType PrivateKeyType
        {
            get
            {
                AssetProperty prop = GetProperty(privateKeyTypeKey);
                // Unlike the other enum properties, the fallback here is NoKey rather than a
                // Default member.
                return ((prop != null) && (prop.IntegerValues.Length > 0) ? (Daldevel.Hub.PrivateKeyType)prop.IntegerValues.First() : Daldevel.Hub.PrivateKeyType.NoKey);
            }
            set
            {
                SetProperty(privateKeyTypeKey, value, AssetPropertyType.Integer | AssetPropertyType.Enumeration | AssetPropertyType.PrivateKeyType);
            }
        }

        public int ReconnectDelay
        {
            get
            {
                AssetProperty prop = GetProperty(reconnectDelayKey);
                // 0 when unset; the value passes through ToLauncherModel without a substitute.
                return ((prop != null) && (prop.IntegerValues.Length > 0) ? (int)prop.IntegerValues.First() : default);
            }
            set
            {
                SetProperty(reconnectDelayKey, value, AssetPropertyType.Integer);
            }
        }

        public bool ShowLogs
        {
            get
            {
                AssetProperty prop = GetProperty(showLogsKey);
                return ((prop != null) && (prop.BooleanValues.Length > 0) && (prop.BooleanValues.First()));
            }
            set
            {
                SetProperty(showLogsKey, value, AssetPropertyType.Boolean);
            }
        }

        public int TCPKeepaliveInterval
        {
            get
            {
                AssetProperty prop = GetProperty(tcpKeepaliveIntervalKey);
                // 0 when unset, and passed to the launcher as is, separately from
                // EnableTCPKeepalives.
                return ((prop != null) && (prop.IntegerValues.Length > 0) ? (int)prop.IntegerValues.First() : default);
            }
            set
            {
                SetProperty(tcpKeepaliveIntervalKey, value, AssetPropertyType.Integer);
            }
        }

        public bool TryAgent
        {
            get
            {
                AssetProperty prop = GetProperty(tryAgentKey);
                return ((prop != null) && (prop.BooleanValues.Length > 0) && (prop.BooleanValues.First()));
            }
            set
            {
                SetProperty(tryAgentKey, value, AssetPropertyType.Boolean);
            }
        }

        public bool Verbose
        {
            get
            {
                AssetProperty prop = GetProperty(verboseKey);
                return ((prop != null) && (prop.BooleanValues.Length > 0) && (prop.BooleanValues.First()));
            }
            set
            {
                SetProperty(verboseKey, value, AssetPropertyType.Boolean);
            }
        }

        /// <summary>
        /// Builds a fresh SshTunnelSettings on each call by reading the public getters above, so
        /// each value gets the same fallback as when read directly. Username and password come from
        /// the base model's Credentials, not from this class's keys.
        /// </summary>
        public override SessionSettings ToLauncherModel()
        {
            SshTunnelSettings launcherModel = new SshTunnelSettings();
            launcherModel.Hostname = this.Host;
            // A stored port of 0, which is also what an unset port reads as, becomes 22. For
            // example, a stored 2222 stays 2222, while no stored port gives 22.
            launcherModel.Port = this.HostPort == default ? 22 : this.HostPort;
            launcherModel.Username = this.Credentials.Username;
            launcherModel.PromptForPassword = this.AlwaysAskForPassword;
            // Both secrets are wrapped through SecureStringHelper.FromString before being handed
            // to the launcher, which takes them as secure strings.
            launcherModel.Password = SecureStringHelper.FromString(this.Credentials.Password);
            launcherModel.PrivateKeyData = SecureStringHelper.FromString(this.PrivateKeyData);
            launcherModel.LogToFile = this.EnableLogging;
            launcherModel.Verbose = this.Verbose;
            launcherModel.InternetProtocol = Convert(this.InternetProtocol);
            launcherModel.AllowAgentForwarding = this.AllowAgentForwarding;
            launcherModel.UseAgent = this.TryAgent;
            launcherModel.TCPKeepaliveInterval = this.TCPKeepaliveInterval;
            launcherModel.EnableTCPKeepalives = this.EnableTCPKeepalives;
            launcherModel.DisconnectAction = Convert(this.DisconnectAction);
            launcherModel.HideOnConnect = this.HideOnConnect;
            launcherModel.NoShell = this.NoShell;
            launcherModel.ReconnectDelay = this.ReconnectDelay;
            // Always assigns an array, never null: one PortForward copied field by field from the
            // constructor's model, or an empty array when there is none.
            launcherModel.PortForwards = this.PortForward != null
                ? new PortForward[] { new PortForward(this.PortForward.Source, this.PortForward.SourcePort, this.PortForward.Destination, this.PortForward.DestinationPort, this.PortForward.Mode) }
                : new PortForward[0];
            return launcherModel;
        }

        /// <summary>
        /// Translates the hub's disconnect action into the launcher API's enum of the same name.
        /// Both are written fully qualified because the two namespaces each define this type.
        /// </summary>
        private static Daldevel.Launcher.Api.TerminalDisconnectAction Convert(Daldevel.Hub.TerminalDisconnectAction terminalDisconnectAction)
        {
            switch(terminalDisconnectAction)
            {
                case Daldevel.Hub.TerminalDisconnectAction.Close:
                    return Daldevel.Launcher.Api.TerminalDisconnectAction.Close;
                case Daldevel.Hub.TerminalDisconnectAction.KeepOpen:
                    return Daldevel.Launcher.Api.TerminalDisconnectAction.KeepOpen;
                case Daldevel.Hub.TerminalDisconnectAction.Reconnect:
                    return Daldevel.Launcher.Api.TerminalDisconnectAction.Reconnect;
                // Default and any integer that was cast in without matching a named member fall
                // back to Close.
                default:
                    return Daldevel.Launcher.Api.TerminalDisconnectAction.Close;
            }
        }

        /// <summary>
        /// Only InternetProtocol.IPv6 is carried across. Every other value, Default included,
        /// returns TerminalInternetProtocol.Default.
        /// </summary>
        private static TerminalInternetProtocol Convert(Daldevel.Hub.InternetProtocol internetProtocol)
        {
            if (internetProtocol == Daldevel.Hub.InternetProtocol.IPv6)
            {
                return TerminalInternetProtocol.IPv6;
            }
            return TerminalInternetProtocol.Default;
        }
    }
}
