namespace Daldevel.Launcher.Api
{
    /// <summary>
    /// The long names are those the protocol helpers use.
    /// </summary>
    public enum ProxyTunnelType
    {
        Http = 0,
        PROXY_TUNNEL_TYPE_HTTPS = Http,
        Socks4 = 1,
        PROXY_TUNNEL_TYPE_SOCKS4 = Socks4,
        Socks4A = 2,
        PROXY_TUNNEL_TYPE_SOCKS4A = Socks4A,
        Socks5 = 3,
        PROXY_TUNNEL_TYPE_SOCKS5 = Socks5
    }

    public enum FtpProxyType
    {
        Http = 0,
        Socks4 = 1,
        Socks4A = 2,
        Socks5 = 3
    }

    /// <summary>
    /// Explicit negotiates TLS on the control connection (AUTH TLS); Implicit connects with TLS.
    /// </summary>
    public enum FtpSecurityType
    {
        None = 0,
        Explicit = 1,
        Implicit = 2
    }
}
