namespace Daldevel.Launcher.Api
{
    /// <summary>
    /// Passed to the terminal as its number, so the values are those of
    /// Daldevel.Protocols.ProxyType.
    /// </summary>
    public enum TerminalProxyType
    {
        None = 0,
        Socks4 = 1,
        Socks5 = 3,
        Http = 4,
        Telnet = 6,

        /// <summary>
        /// A local command makes the connection.
        /// </summary>
        Local = 7,
        RcdProxy = 8
    }

    /// <summary>
    /// Whether the proxy resolves host names; passed to the terminal as its number.
    /// </summary>
    public enum TerminalDnsLookupType
    {
        Yes = 0,
        Always = Yes,
        No = 1,
        Disabled = No,
        Automatic = 2
    }

    public enum TerminalInternetProtocol
    {
        Automatic = 0,
        Default = Automatic,
        IPv4 = 1,
        Ipv4 = IPv4,
        IPv6 = 2,
        Ipv6 = IPv6
    }

    /// <summary>
    /// What happens to the tab when the remote side ends the session.
    /// </summary>
    public enum TerminalDisconnectAction
    {
        Close = 0,
        KeepOpen = 1,
        Reconnect = 2,
        Return = 3
    }
}
