/*
 * Base of the file transfer settings. On top of BaseSettings it adds the remote Host and
 * directory, local path and view options, channel and transfer security flags, logging, and an
 * optional proxy. A subclass passes its SessionType to the protected constructor.
 */
using System.Security;

namespace Daldevel.Launcher.Api
{
    /// <summary>
    /// Common base of the file transfer settings (FTP, SFTP, SCP, WebDAV).
    /// </summary>
    public abstract class DaldevelProtocolSettings : BaseSettings
    {
        protected DaldevelProtocolSettings(SessionType sessionType) : base(sessionType)
        { }

        /// <summary>
        /// Host sits alongside the inherited Hostname, and nothing here relates the two.
        /// </summary>
        public string Host { get; set; }
        public string Directory { get; set; }
        public string StartingLocation { get; set; }
        public string LocalPath { get; set; }
        public bool ShowLocalFiles { get; set; }
        public bool ShowFilesInTreeView { get; set; }
        public string CertificatePath { get; set; }
        public bool PassiveMode { get; set; }
        public bool ClearCommandChannel { get; set; }
        public bool SecureTransfers { get; set; }
        public bool UseSshAuthenticationAgent { get; set; }

        public int VerboseLevel { get; set; }
        public bool CommandReplyLogEnabled { get; set; }
        public bool LogToFile { get; set; }
        public string LogPath { get; set; }

        /// <summary>
        /// The proxy has its own user, domain and password, separate from the inherited Username
        /// and Password; ProxyPasswordItem is a SecureString like Password.
        /// </summary>
        public bool UseProxy { get; set; }
        public string ProxyUrl { get; set; }
        public int ProxyPort { get; set; }
        public string ProxyUserName { get; set; }
        public string ProxyDomain { get; set; }
        public SecureString ProxyPasswordItem { get; set; }
        public bool ProxyBypassOnLocal { get; set; }
    }
}
