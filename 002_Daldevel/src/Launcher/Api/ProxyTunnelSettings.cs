namespace Daldevel.Launcher.Api
{
    /// <summary>
    /// A local port forwarded to RemoteHost:Port through an HTTP or SOCKS proxy; Hostname and
    /// ProxyPort are the proxy, Username and Password its credentials.
    /// </summary>
    public class ProxyTunnelSettings : BaseSettings
    {
        public ProxyTunnelSettings() : base(SessionType.ProxyTunnel)
        { }

        public ProxyTunnelType ProxyTunnelType { get; set; }
        public int ProxyPort { get; set; }
        public string RemoteHost { get; set; }
        public string LocalHost { get; set; }
        public int LocalPort { get; set; }
    }
}
