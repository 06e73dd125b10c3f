/*
 * Wraps a hub asset entry that describes an SSH port-forward session and exposes each stored
 * setting as a typed property. Every property is read and written through the base model's
 * GetProperty and SetProperty under its own fixed key string, and each getter falls back to a
 * default when the property is absent or holds no values. Port-forward entries are turned into
 * PortForwardModel objects once, in the constructor. ToLauncherModel then reads these properties
 * into an SshPortForwardSettings for the launcher API, using two Convert overloads to translate
 * the hub enums into API enums.
 */
using Daldevel.Launcher.Api;
using Daldevel.Launcher.Hub.Attributes;
using Daldevel.Hub;
using Daldevel.Hub.Interoperability.Common;
using System;
using System.Linq;
using PrivateKeyType = Daldevel.Hub.PrivateKeyType;

namespace Daldevel.Launcher.Hub.Models.SSHPortForward
{
    /// <summary>
    /// Pairs this model class with the definition key "!SshPortForward" and with
    /// SessionType.SshPortForward.
    /// </summary>
    [EntryDefinitionKey("!SshPortForward", SessionType.SshPortForward)]
    public class SSHPortForwardModel : BaseHubModel
    {
        /// <summary>
        /// Built once in the constructor from the port-forwards property and returned as is by
        /// PortForwards. It stays null when that property is missing or has zero entries, and
        /// ToLauncherModel turns null into an empty array.
        /// </summary>
        private readonly PortForwardModel[]? portForwards;
        /// <summary>
        /// Each key string names one stored property of the entry. A property's getter and setter
        /// must use the same key, so editing a string here changes where that setting is both read
        /// and written.
        /// </summary>
        private readonly string allowAgentForwardingKey = "!AllowAgentForwa";
        private readonly string alwaysAcceptFingerprintDefaultBooleanKey = "!AlwaysAcceptFin";
        private readonly string alwaysaskforpasswordKey = "!AlwaysAskForPas";
        private readonly string disconnectActionKey = "!DcAction";
        private readonly string enableLoggingKey = "!EnableLogging";
        private readonly string enableTCPKeepalivesKey = "!EnableTCPKeepal";
        private readonly string gssApiAuthenticationKey = "!GssApiAuth";
        private readonly string hideOnConnectKey = "!HideOnCon";
        private readonly string hostKey = "!Host";
        private readonly string hostPortKey = "!HostPort";
        private readonly string internetProtocolKey = "!InternetProtoco";
        private readonly string logPathKey = "!LogPath";
        private readonly string noShellKey = "!NoShell";
        private readonly string portForwardsKey = "!PortForwards";
        private readonly string privateKeyConnectionIDKey = "!PKConID";
        private readonly string privateKeyDataKey = "!PKData";
        private readonly string privateKeyFileNameKey = "!PKFileName";
        private readonly string privateKeyPassPhraseKey = "!PKPP";
        private readonly string privateKeyPromptForPassPhraseKey = "!PKPromptForPP";
        private readonly string privateKeyTypeKey = "!PKType";
        private readonly string reconnectDelayKey = "!ReconnectDelay";
        private readonly string showLogsKey = "!ShowLogs";
        private readonly string tcpKeepaliveIntervalKey = "!TCPKeepaliveInt";
        private readonly string tryAgentKey = "!TryAgent";
        private readonly string verboseKey = "!Verbose";

        /// <summary>
        /// The base constructor runs first, so GetProperty can already read from the entry when the
        /// port forwards are loaded below.
        /// </summary>
        public SSHPortForwardModel(AssetEntry entry) : base(entry)
        {
            var portForwardsProperty = GetProperty(portForwardsKey);
            // Both the null check and the length check are needed; an empty entry list leaves
            // portForwards null rather than an empty array.
            if (portForwardsProperty != null && portForwardsProperty.Entries.Length > 0)
            {
                // Wraps each entry's EmbeddedEntry in its own PortForwardModel and keeps the
                // stored order.
                portForwards = portForwardsProperty.Entries.Select(port => { return new PortForwardModel(port.EmbeddedEntry); }).ToArray();
            }
        }

        /// <summary>
        /// Boolean getters in this class share one pattern. A missing property or an empty
        /// BooleanValues array yields false, and otherwise only the first element counts, so [true,
        /// false] yields true. The &amp;&amp; chain short-circuits, which keeps index 0 from being
        /// read on an empty array.
        /// </summary>
        public bool AllowAgentForwarding
        {
            get
            {
                var property = GetProperty(allowAgentForwardingKey);
                return property != null && property.BooleanValues.Length > 0 && property.BooleanValues[0];
            }

            // Boolean setters pass AssetPropertyType.Boolean, so the getter finds the value again
            // in BooleanValues.
            set { SetProperty(allowAgentForwardingKey, value, AssetPropertyType.Boolean); }
        }

        /// <summary>
        /// Reads the first integer value and casts it to DefaultBoolean, returning
        /// DefaultBoolean.Default when nothing is stored. An integer that matches no member still
        /// casts without error and is returned as an unnamed enum value.
        /// </summary>
        public DefaultBoolean AlwaysAcceptFingerprintDefaultBoolean
        {
            get
            {
                var property = GetProperty(alwaysAcceptFingerprintDefaultBooleanKey);
                if (property == null || property.IntegerValues.Length == 0)
                {
                    return DefaultBoolean.Default;
                }
                
                return (DefaultBoolean) property.IntegerValues[0];
            }

            // Written with the DefaultBoolean property type, while the getter reads the value back
            // from IntegerValues.
            set { SetProperty(alwaysAcceptFingerprintDefaultBooleanKey, value, AssetPropertyType.DefaultBoolean); }
        }

        public bool Alwaysaskforpassword
        {
            get
            {
                var property = GetProperty(alwaysaskforpasswordKey);
                return property != null && property.BooleanValues.Length > 0 && property.BooleanValues[0];
            }

            set { SetProperty(alwaysaskforpasswordKey, value, AssetPropertyType.Boolean); }
        }

        /// <summary>
        /// Falls back to TerminalDisconnectAction.Default when unset. ToLauncherModel's Convert
        /// maps Default to Close.
        /// </summary>
        public Daldevel.Hub.TerminalDisconnectAction DisconnectAction
        {
            get
            {
                var property = GetProperty(disconnectActionKey);
                if (property == null || property.IntegerValues.Length == 0)
                {
                    return Daldevel.Hub.TerminalDisconnectAction.Default;
                }
                
                return (Daldevel.Hub.TerminalDisconnectAction) property.IntegerValues[0];
            }

            // Written with the TerminalDisconnectAction property type and read back from
            // IntegerValues as an integer.
            set { SetProperty(disconnectActionKey, value, AssetPropertyType.TerminalDisconnectAction); }
        }

        public bool EnableLogging
        {
            get
            {
                var property = GetProperty(enableLoggingKey);
                return property != null && property.BooleanValues.Length > 0 && property.BooleanValues[0];
            }

            set { SetProperty(enableLoggingKey, value, AssetPropertyType.Boolean); }
        }

        public bool EnableTCPKeepalives
        {
            get
            {
                var property = GetProperty(enableTCPKeepalivesKey);
                return property != null && property.BooleanValues.Length > 0 && property.BooleanValues[0];
            }

            set { SetProperty(enableTCPKeepalivesKey, value, AssetPropertyType.Boolean); }
        }

        public bool GssApiAuthentication
        {
            get
            {
                var property = GetProperty(gssApiAuthenticationKey);
                return property != null && property.BooleanValues.Length > 0 && property.BooleanValues[0];
            }

            set { SetProperty(gssApiAuthenticationKey, value, AssetPropertyType.Boolean); }
        }

        public bool HideOnConnect
        {
            get
            {
                var property = GetProperty(hideOnConnectKey);
                return property != null && property.BooleanValues.Length > 0 && property.BooleanValues[0];
            }

            set { SetProperty(hideOnConnectKey, value, AssetPropertyType.Boolean); }
        }

        /// <summary>
        /// String getters return string.Empty, never null, when the property is missing or has no
        /// string values, and only the first string is used.
        /// </summary>
        public string Host
        {
            get
            {
                var property = GetProperty(hostKey);
                if (property == null || property.StringValues.Length == 0)
                {
                    return string.Empty;
                }
                         
                return property.StringValues[0];
            }

            set { SetProperty(hostKey, value, AssetPropertyType.String); }
        }

        /// <summary>
        /// Returns 0 when no port is stored. ToLauncherModel treats 0 as "use 22", so a missing
        /// port and an explicit 0 lead to the same connection port.
        /// </summary>
        public int HostPort
        {
            get
            {
                var property = GetProperty(hostPortKey);
                if (property == null || property.IntegerValues.Length == 0)
                {
                    return 0;
                }
                
                // Takes the first stored integer and casts it to int.
                return (int) property.IntegerValues[0];
            }

            set { SetProperty(hostPortKey, value, AssetPropertyType.Integer); }
        }

        /// <summary>
        /// Returns InternetProtocol.Default when unset. Convert maps Default, like any value other
        /// than IPv4 or IPv6, to TerminalInternetProtocol.IPv4.
        /// </summary>
        public InternetProtocol InternetProtocol
        {
            get
            {
                var property = GetProperty(internetProtocolKey);
                if (property == null || property.IntegerValues.Length == 0)
                {
                    return InternetProtocol.Default;
                }
                
                return (InternetProtocol) property.IntegerValues[0];
            }

            set { SetProperty(internetProtocolKey, value, AssetPropertyType.InternetProtocol); }
        }

        public string LogPath
        {
            get
            {
                var property = GetProperty(logPathKey);
                if (property == null || property.StringValues.Length == 0)
                {
                    return string.Empty;
                }
                
                return property.StringValues[0];
            }

            set { SetProperty(logPathKey, value, AssetPropertyType.String); }
        }

        public bool NoShell
        {
            get
            {
                var property = GetProperty(noShellKey);
                return property != null && property.BooleanValues.Length > 0 && property.BooleanValues[0];
            }

            set { SetProperty(noShellKey, value, AssetPropertyType.Boolean); }
        }

        /// <summary>
        /// The getter returns the array built in the constructor. The setter hands the value to
        /// SetProperty under the port-forwards key with a null property type.
        /// </summary>
        public PortForwardModel[]? PortForwards
        {
            get => portForwards;
            set { SetProperty(portForwardsKey, value, null); }
        }

        /// <summary>
        /// Reads the first stored string under its own key, or string.Empty when none is stored.
        /// </summary>
        public string PrivateKeyConnectionID
        {
            get
            {
                var property = GetProperty(privateKeyConnectionIDKey);
                if (property == null || property.StringValues.Length == 0)
                {
                    return string.Empty;
                }
                
                return property.StringValues[0];
            }

            set { SetProperty(privateKeyConnectionIDKey, value, AssetPropertyType.String); }
        }

        /// <summary>
        /// Returned as plain text here. ToLauncherModel passes it through
        /// SecureStringHelper.FromString before it reaches the settings object.
        /// </summary>
        public string PrivateKeyData
        {
            get
            {
                var property = GetProperty(privateKeyDataKey);
                if (property == null || property.StringValues.Length == 0)
                {
                    return string.Empty;
                }
                
                return property.StringValues[0];
            }
            
            set { SetProperty(privateKeyDataKey, value, AssetPropertyType.String); }
        }

        public string PrivateKeyFileName
        {
            get
            {
                var property = GetProperty(privateKeyFileNameKey);
                if (property == null || property.StringValues.Length == 0)
                {
                    return string.Empty;
                }
                
                return property.StringValues[0];
            }

            set { SetProperty(privateKeyFileNameKey, value, AssetPropertyType.String); }
        }

        /// <summary>
        /// Follows the same string pattern as the other key properties: the first stored string, or
        /// string.Empty.
        /// </summary>
        public string PrivateKeyPassPhrase
        {
            get
            {
                var property = GetProperty(privateKeyPassPhraseKey);
                if (property == null || property.StringValues.Length == 0)
                {
                    return string.Empty;
                }
                
                return property.StringValues[0];
            }
            
            set { SetProperty(privateKeyPassPhraseKey, value, AssetPropertyType.String); }
        }


        public bool PrivateKeyPromptForPassPhrase
        {
            get
            {
                var property = GetProperty(privateKeyPromptForPassPhraseKey);
                return property != null && property.BooleanValues.Length > 0 && property.BooleanValues[0];
            }

            set { SetProperty(privateKeyPromptForPassPhraseKey, value, AssetPropertyType.Boolean); }
        }

        /// <summary>
        /// Defaults to PrivateKeyType.NoKey when no integer is stored. Otherwise the first integer
        /// is cast to the enum.
        /// </summary>
        public PrivateKeyType PrivateKeyType
        {
            get
            {
                var property = GetProperty(privateKeyTypeKey);
                if (property == null || property.IntegerValues.Length == 0)
                {
                    return PrivateKeyType.NoKey;
                }
                
                return (PrivateKeyType) property.IntegerValues[0];
            }

            set { SetProperty(privateKeyTypeKey, value, AssetPropertyType.PrivateKeyType); }
        }

        /// <summary>
        /// Returns 0 when unset and is copied unchanged into the launcher settings.
        /// </summary>
        public int ReconnectDelay
        {
            get
            {
                var property = GetProperty(reconnectDelayKey);
                if (property == null || property.IntegerValues.Length == 0)
                {
                    return 0;
                }
                
                return (int) property.IntegerValues[0];
            }

            set { SetProperty(reconnectDelayKey, value, AssetPropertyType.Integer); }
        }

        public bool ShowLogs
        {
            get
            {
                var property = GetProperty(showLogsKey);
                return property != null && property.BooleanValues.Length > 0 && property.BooleanValues[0];
            }

            set { SetProperty(showLogsKey, value, AssetPropertyType.Boolean); }
        }

        /// <summary>
        /// Returns 0 when unset. It is copied into the settings alongside EnableTCPKeepalives,
        /// which is read separately.
        /// </summary>
        public int TCPKeepaliveInterval
        {
            get
            {
                var property = GetProperty(tcpKeepaliveIntervalKey);
                if (property == null || property.IntegerValues.Length == 0)
                {
                    return 0;
                }
                
                return (int) property.IntegerValues[0];
            }

            set { SetProperty(tcpKeepaliveIntervalKey, value, AssetPropertyType.Integer); }
        }

        public bool TryAgent
        {
            get
            {
                var property = GetProperty(tryAgentKey);
                return property != null && property.BooleanValues.Length > 0 && property.BooleanValues[0];
            }

            set { SetProperty(tryAgentKey, value, AssetPropertyType.Boolean); }
        }

        public bool Verbose
        {
            get
            {
                var property = GetProperty(verboseKey);
                return property != null && property.BooleanValues.Length > 0 && property.BooleanValues[0];
            }

            set { SetProperty(verboseKey, value, AssetPropertyType.Boolean); }
        }

        /// <summary>
        /// Builds a new SshPortForwardSettings on each call by reading the properties above at that
        /// moment. Username and Password come from the base model's Credentials, and the password
        /// and private key data go through SecureStringHelper.FromString. A HostPort of 0 becomes
        /// 22, so a stored 0 gives 22 and a stored 2222 stays 2222. The two enums pass through the
        /// Convert overloads, and a null PortForwards becomes Array.Empty rather than null.
        /// </summary>
        public override SessionSettings ToLauncherModel()
        {
            // Each PortForwardModel becomes an Api.PortForward built from its Source, SourcePort,
            // Destination, DestinationPort and Mode, in the same order as the stored entries.
            return new SshPortForwardSettings
            {
                Hostname = Host,
                Port = HostPort == 0 ? 22 : HostPort,
                Username = Credentials.Username,
                PromptForPassword = Alwaysaskforpassword,
                Password = SecureStringHelper.FromString(Credentials.Password),
                PrivateKeyData = SecureStringHelper.FromString(PrivateKeyData),
                LogToFile = EnableLogging,
                Verbose = Verbose,
                InternetProtocol = Convert(InternetProtocol),
                AllowAgentForwarding = AllowAgentForwarding,
                UseAgent = TryAgent,
                TCPKeepaliveInterval = TCPKeepaliveInterval,
                EnableTCPKeepalives = EnableTCPKeepalives,
                DisconnectAction = Convert(DisconnectAction),
                HideOnConnect = HideOnConnect,
                NoShell = NoShell,
                ReconnectDelay = ReconnectDelay,
                PortForwards = PortForwards?.Select(item => new Api.PortForward(item.Source, item.SourcePort, item.Destination, item.DestinationPort, item.Mode)).ToArray() ?? Array.Empty<Api.PortForward>()
            };
        }
        
        /// <summary>
        /// Maps Close, KeepOpen and Reconnect one to one onto the API enum. The discard arm sends
        /// everything else, including Default and any unnamed cast value, to Close, so KeepOpen
        /// gives KeepOpen and Default gives Close.
        /// </summary>
        private static Api.TerminalDisconnectAction Convert(Daldevel.Hub.TerminalDisconnectAction terminalDisconnectAction) => terminalDisconnectAction switch
        {
            Daldevel.Hub.TerminalDisconnectAction.Close => Api.TerminalDisconnectAction.Close,
            Daldevel.Hub.TerminalDisconnectAction.KeepOpen => Api.TerminalDisconnectAction.KeepOpen,
            Daldevel.Hub.TerminalDisconnectAction.Reconnect => Api.TerminalDisconnectAction.Reconnect,
            _ => Api.TerminalDisconnectAction.Close
        };
        
        /// <summary>
        /// Maps IPv4 and IPv6 directly. Any other value, including Default, falls to the discard
        /// arm and becomes IPv4.
        /// </summary>
        private static TerminalInternetProtocol Convert(Daldevel.Hub.InternetProtocol internetProtocol) => internetProtocol switch
        {
            Daldevel.Hub.InternetProtocol.IPv4 => TerminalInternetProtocol.IPv4,
            Daldevel.Hub.InternetProtocol.IPv6 => TerminalInternetProtocol.IPv6,
            _ => TerminalInternetProtocol.IPv4
        };
    }
}
