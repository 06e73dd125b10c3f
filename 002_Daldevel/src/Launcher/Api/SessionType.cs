namespace Daldevel.Launcher.Api
{
    /// <summary>
    /// The kind of session a settings object opens. Some kinds carry two names: the session
    /// classes register one and the settings producers (Hub entries, server answers) use the
    /// other, so both names share one value and reach the same session class. Zero is no kind,
    /// so settings whose type was never given match no session.
    /// </summary>
    public enum SessionType
    {
        FreeRdp = 1,
        RDP = FreeRdp,
        FreeVnc = 2,
        VNC = FreeVnc,
        Ard = 3,
        Amt = 4,
        VMRC = 5,
        Wayk = 6,
        SSH = 7,
        SshShell = SSH,
        Telnet = 8,
        Tunnel = 9,
        SshTunnel = Tunnel,
        PortForward = 10,
        SshPortForward = PortForward,
        ProxyTunnel = 11,
        Ftp = 12,
        FTP = Ftp,
        Sftp = 13,
        SFTP = Sftp,
        Scp = 14,
        WebDav = 15,
        WebDAV = WebDav,
        Tftp = 16,
        WebBrowser = 17,

        /// <summary>
        /// Produced from Hub entries; no session class opens it.
        /// </summary>
        CommandLine = 18,

        /// <summary>
        /// Produced from Hub entries; no session class opens it.
        /// </summary>
        TeamViewer = 19
    }
}
