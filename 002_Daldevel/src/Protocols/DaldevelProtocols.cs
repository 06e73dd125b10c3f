namespace Daldevel.Protocols
{
    /// <summary>
    /// Settings shared by every client and terminal of the library. The launcher sets the
    /// known-hosts paths at start; the native side reads and updates those files when it checks a
    /// server's host key (SSH) or certificate (SSL).
    /// </summary>
    public static class DaldevelProtocols
    {
        public static string SshKnownHostsPath { get; set; }

        public static string SslCertificateKnownHostsPath { get; set; }
    }
}
