/*
 * Holds the connection, logging and proxy members that Telnet and SSH terminals share. Each
 * subclass passes its own kind to the constructor.
 */
using System.Security;

namespace Daldevel.Launcher.Api
{
    /// <summary>
    /// Common base of the Telnet and SSH terminal settings.
    /// </summary>
    public abstract class TerminalSettings : BaseSettings
    {
        protected TerminalSettings(SessionType sessionType) : base(sessionType)
        { }

        public bool Verbose { get; set; }
        public bool LogToFile { get; set; }
        public bool TcpKeepAlive { get; set; }
        /// <summary>
        /// Left unset, InternetProtocol is Automatic, ProxyType is None and ProxyDnsLookup is Yes,
        /// since those are the zero members of their enums.
        /// </summary>
        public TerminalInternetProtocol InternetProtocol { get; set; }

        public TerminalProxyType ProxyType { get; set; }
        public string ProxyHost { get; set; }
        public int ProxyPort { get; set; }
        public string ProxyUsername { get; set; }
        /// <summary>
        /// Read from a plain JSON string by SecureStringConverter.
        /// </summary>
        public SecureString ProxyPassword { get; set; }
        public string ProxyExclusion { get; set; }
        public bool ProxyIncludeLocal { get; set; }
        public TerminalDnsLookupType ProxyDnsLookup { get; set; }
        public string ProxyConnectCommand { get; set; }
    }
}
