/*
 * Wraps an asset entry that describes a Telnet connection, exposing its stored settings as typed
 * properties and turning them into launcher session settings. Each getter looks up its key through
 * the base class's GetProperty and returns the first stored value, or a fixed fallback when the
 * property is absent or holds no values. Each setter writes back through SetProperty along with a
 * property type. ToLauncherModel reads every setting through these getters, maps the three enum
 * settings through the private Convert overloads, and adds the username and password from
 * Credentials, so any key the entry lacks contributes its getter's default.
 */
using System;
using System.Windows;
using Daldevel.Launcher.Api;
using Daldevel.Launcher.Hub.Attributes;
using Daldevel.Hub.Interoperability.Common;
using Daldevel.Hub;

namespace Daldevel.Launcher.Hub.Models.Telnet
{
    /// <summary>
    /// The attribute ties this model to the "!Telnet" definition key and to SessionType.Telnet.
    /// </summary>
    [Daldevel.Launcher.Hub.Attributes.EntryDefinitionKey("!Telnet", SessionType.Telnet)]
    public class TelnetModel : BaseHubModel
    {
        /// <summary>
        /// All settings live in the entry handed to the base constructor; apart from the key
        /// strings below, this class keeps no state of its own.
        /// </summary>
        public TelnetModel(AssetEntry entry) : base(entry)
        {
        }

        #region JsonKeys

        /// <summary>
        /// Each key names one stored property, read and written only by the matching property
        /// below. If a key string changes, values saved under the old name are no longer found, and
        /// the getter falls back to its default.
        /// </summary>
        private readonly string alwaysAskForPasswordKey = "!AlwaysAskForPw";
        private readonly string hostKey = "!Host";
        private readonly string internetProtocolKey = "!InternetProt";
        private readonly string portKey = "!HostPort";
        private readonly string proxyConnectCommandKey = "!ProxyConCmd";
        private readonly string proxyDNSLookupKey = "!ProxyDnsLookup";
        private readonly string proxyExclusionKey = "!ProxyExclusion";
        private readonly string proxyHostKey = "!ProxyHost";
        private readonly string proxyIncludeLocalKey = "!ProxyIncludeLoc";
        private readonly string proxyPasswordKey = "!ProxyPwd";
        private readonly string proxyPortKey = "!ProxyPort";
        private readonly string proxyTypeKey = "!ProxyType";
        private readonly string proxyUsernameKey = "!ProxyUsername";
        private readonly string tcpKeepAliveKey = "!TcpKeepAlive";
        private readonly string verboseKey = "!Verbose";

        #endregion

        #region Properties

        public bool AlwaysAskForPassword
        {
            get
            {
                // The null check must come first so BooleanValues is only touched on a property
                // that was found. The length check guards against an index error when the property
                // exists but holds no value. Only the first element counts.
                AssetProperty property = GetProperty(alwaysAskForPasswordKey);
                return property != null && property.BooleanValues.Length != 0 && property.BooleanValues[0];
            }
            set
            {
                SetProperty(alwaysAskForPasswordKey, value, AssetPropertyType.Boolean);
            }
        }

        public string Host
        {
            get
            {
                // String settings share one pattern: string.Empty, never null, when nothing is
                // stored, otherwise the first stored string.
                AssetProperty property = GetProperty(hostKey);
                if (property == null || property.StringValues.Length == 0)
                {
                    return string.Empty;
                }

                return property.StringValues[0];
            }
            set
            {
                SetProperty(hostKey, value, AssetPropertyType.String);
            }
        }

        public InternetProtocol InternetProtocol
        {
            get
            {
                AssetProperty property = GetProperty(internetProtocolKey);
                // An unset protocol reads as InternetProtocol.Default, which Convert later turns
                // into Ipv6 because it is not IPv4.
                if (property == null || property.IntegerValues.Length == 0)
                {
                    return InternetProtocol.Default;
                }

                // The stored integer is cast straight to the enum without a range check, so an
                // unknown number comes through as an undefined enum value.
                return (InternetProtocol)property.IntegerValues[0];
            }
            set
            {
                SetProperty(internetProtocolKey, value, (AssetPropertyType)0x260302);
            }
        }

        public int Port
        {
            get
            {
                AssetProperty property = GetProperty(portKey);
                if (property == null || property.IntegerValues.Length == 0)
                {
                    // When no port is stored the getter returns 23, the well-known Telnet port, so
                    // a new entry converts to TelnetSettings with Port = 23.
                    return 23;
                }

                return (int)property.IntegerValues[0];
            }
            set
            {
                SetProperty(portKey, value, (AssetPropertyType)0x30380);
            }
        }

        /// <summary>
        /// The connect command is stored and returned as one string; when unset, TelnetSettings
        /// receives the empty string.
        /// </summary>
        public string ProxyConnectCommand
        {
            get
            {
                AssetProperty property = GetProperty(proxyConnectCommandKey);
                if (property == null || property.StringValues.Length == 0)
                {
                    return string.Empty;
                }

                return property.StringValues[0];
            }
            set
            {
                SetProperty(proxyConnectCommandKey, value, AssetPropertyType.String);
            }
        }

        public TelnetTerminalDnsLookupType ProxyDNSLookup
        {
            get
            {
                AssetProperty property = GetProperty(proxyDNSLookupKey);
                if (property == null || property.IntegerValues.Length == 0)
                {
                    // An unset DNS lookup setting reads as Automatic, which Convert passes through
                    // unchanged.
                    return TelnetTerminalDnsLookupType.Automatic;
                }

                return (TelnetTerminalDnsLookupType)property.IntegerValues[0];
            }
            set
            {
                SetProperty(proxyDNSLookupKey, value, (AssetPropertyType)0x380302);
            }
        }

        /// <summary>
        /// Like the other string settings, only the first stored string is used, and any further
        /// elements are ignored.
        /// </summary>
        public string ProxyExclusion
        {
            get
            {
                AssetProperty property = GetProperty(proxyExclusionKey);
                if (property == null || property.StringValues.Length == 0)
                {
                    return string.Empty;
                }

                return property.StringValues[0];
            }
            set
            {
                SetProperty(proxyExclusionKey, value, AssetPropertyType.String);
            }
        }

        public string ProxyHost
        {
            get
            {
                AssetProperty property = GetProperty(proxyHostKey);
                if (property == null || property.StringValues.Length == 0)
                {
                    return string.Empty;
                }

                return property.StringValues[0];
            }
            set
            {
                SetProperty(proxyHostKey, value, AssetPropertyType.String);
            }
        }

        public bool ProxyIncludeLocal
        {
            get
            {
                AssetProperty property = GetProperty(proxyIncludeLocalKey);
                return property != null && property.BooleanValues.Length != 0 && property.BooleanValues[0];
            }
            set
            {
                SetProperty(proxyIncludeLocalKey, value, AssetPropertyType.Boolean);
            }
        }

        /// <summary>
        /// The proxy password is held as a plain string in the entry; it is wrapped with
        /// SecureStringHelper.FromString only when ToLauncherModel builds the settings.
        /// </summary>
        public string ProxyPassword
        {
            get
            {
                AssetProperty property = GetProperty(proxyPasswordKey);
                if (property == null || property.StringValues.Length == 0)
                {
                    return string.Empty;
                }

                return property.StringValues[0];
            }
            set
            {
                SetProperty(proxyPasswordKey, value, AssetPropertyType.String);
            }
        }

        public int ProxyPort
        {
            get
            {
                AssetProperty property = GetProperty(proxyPortKey);
                if (property == null || property.IntegerValues.Length == 0)
                {
                    // An unset proxy port reads as 0, unlike Port, which falls back to 23.
                    return 0;
                }

                return (int)property.IntegerValues[0];
            }
            set
            {
                SetProperty(proxyPortKey, value, AssetPropertyType.Integer);
            }
        }

        public TelnetTerminalProxyType ProxyType
        {
            get
            {
                AssetProperty property = GetProperty(proxyTypeKey);
                if (property == null || property.IntegerValues.Length == 0)
                {
                    // When no proxy type is stored the default is None, which Convert maps to
                    // TerminalProxyType.None.
                    return TelnetTerminalProxyType.None;
                }

                // Stored numbers are cast without validation; Convert maps anything outside the
                // five named proxy types to RcdProxy.
                return (TelnetTerminalProxyType)property.IntegerValues[0];
            }
            set
            {
                SetProperty(proxyTypeKey, value, (AssetPropertyType)0x3A0302);
            }
        }

        public string ProxyUsername
        {
            get
            {
                AssetProperty property = GetProperty(proxyUsernameKey);
                if (property == null || property.StringValues.Length == 0)
                {
                    return string.Empty;
                }

                return property.StringValues[0];
            }
            set
            {
                SetProperty(proxyUsernameKey, value, AssetPropertyType.String);
            }
        }

        /// <summary>
        /// TCPKeepAlive and Verbose both read false when unset and are copied unchanged into
        /// TelnetSettings.
        /// </summary>
        public bool TCPKeepAlive
        {
            get
            {
                AssetProperty property = GetProperty(tcpKeepAliveKey);
                return property != null && property.BooleanValues.Length != 0 && property.BooleanValues[0];
            }
            set
            {
                SetProperty(tcpKeepAliveKey, value, AssetPropertyType.Boolean);
            }
        }

        public bool Verbose
        {
            get
            {
                AssetProperty property = GetProperty(verboseKey);
                return property != null && property.BooleanValues.Length != 0 && property.BooleanValues[0];
            }
            set
            {
                SetProperty(verboseKey, value, AssetPropertyType.Boolean);
            }
        }

        #endregion

        /// <summary>
        /// Builds a new TelnetSettings on each call from the values stored at that moment. For an
        /// entry that holds only a host, the result has port 23, Ipv6, automatic DNS lookup, proxy
        /// type None, proxy port 0 and empty proxy strings. The Credentials username and password
        /// come from the base class; the password is wrapped with SecureStringHelper.FromString,
        /// just as the proxy password is.
        /// </summary>
        public override SessionSettings ToLauncherModel()
        {
            return new TelnetSettings
            {
                Hostname = Host,
                PromptForPassword = AlwaysAskForPassword,
                InternetProtocol = Convert(InternetProtocol),
                Port = Port,
                ProxyConnectCommand = ProxyConnectCommand,
                ProxyDnsLookup = Convert(ProxyDNSLookup),
                ProxyExclusion = ProxyExclusion,
                ProxyHost = ProxyHost,
                ProxyPassword = SecureStringHelper.FromString(ProxyPassword),
                ProxyPort = ProxyPort,
                ProxyType = Convert(ProxyType),
                ProxyUsername = ProxyUsername,
                TcpKeepAlive = TCPKeepAlive,
                Verbose = Verbose,
                ProxyIncludeLocal = ProxyIncludeLocal,
                Password = SecureStringHelper.FromString(Credentials.Password),
                Username = Credentials.Username
            };
        }

        /// <summary>
        /// Only IPv4 maps to Ipv4. Every other value, including InternetProtocol.Default and any
        /// undefined number read from storage, maps to Ipv6.
        /// </summary>
        private static TerminalInternetProtocol Convert(InternetProtocol protocol)
        {
            if (protocol == InternetProtocol.IPv4)
            {
                return TerminalInternetProtocol.Ipv4;
            }

            return TerminalInternetProtocol.Ipv6;
        }

        /// <summary>
        /// Automatic maps to Automatic and No maps to Disabled; every other value, including an
        /// unknown stored number, becomes Always.
        /// </summary>
        private static TerminalDnsLookupType Convert(TelnetTerminalDnsLookupType dnsLookupType)
        {
            if (dnsLookupType == TelnetTerminalDnsLookupType.Automatic)
            {
                return TerminalDnsLookupType.Automatic;
            }
            if (dnsLookupType == TelnetTerminalDnsLookupType.No)
            {
                return TerminalDnsLookupType.Disabled;
            }

            return TerminalDnsLookupType.Always;
        }

        /// <summary>
        /// Each of the five named proxy types maps to the member of the same name. Any other value,
        /// such as an undefined number cast from storage, falls through to RcdProxy.
        /// </summary>
        private static TerminalProxyType Convert(TelnetTerminalProxyType proxyType)
        {
            switch(proxyType)
            {
                case TelnetTerminalProxyType.None:
                    return TerminalProxyType.None;
                case TelnetTerminalProxyType.Http:
                    return TerminalProxyType.Http;
                case TelnetTerminalProxyType.Socks4:
                    return TerminalProxyType.Socks4;
                case TelnetTerminalProxyType.Socks5:
                    return TerminalProxyType.Socks5;
                case TelnetTerminalProxyType.Telnet:
                    return TerminalProxyType.Telnet;
                default:
                    return TerminalProxyType.RcdProxy;
            }
        }
    }
}
