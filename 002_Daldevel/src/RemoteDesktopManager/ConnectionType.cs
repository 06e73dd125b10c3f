/*
 * Lists the kinds a connection entry can have, numbered from 1 upward.
 */
namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// The kind of a stored connection entry.
    /// </summary>
    public enum ConnectionType
    {
        /// <summary>
        /// No member has 0, so a field that was never set holds a value that names no kind.
        /// </summary>
        RDPConfigured = 1,
        RemoteDesktop = 2,
        VNCConfigured = 3,
        AppleRemoteDesktop = 4,
        AMT = 5,
        VMRC = 6,
        Wayk = 7,
        SSHShell = 8,
        SSHTunnel = 9,
        SSHProxy = 10,
        Telnet = 11,
        GenericProxy = 12,
        FTP = 13,
        SFTP = 14,
        SCP = 15,
        WebDav = 16,
        TFTP = 17,
        WebBrowser = 18,
        CmdLine = 19,
        TeamViewer = 20
    }
}
