/*
 * Defines four session types, for FTP, SCP, SFTP and WebDAV, that share all behaviour of
 * BaseFtpSession and differ only in the settings type each accepts. Each constructor passes its
 * settings to the base class and also keeps them in a field of the concrete type, which the
 * SessionSettings override returns. The SessionType attribute tags each class with its enum value
 * and a display name.
 */
using Daldevel.Launcher.Api;

namespace Daldevel.Launcher.Sessions.FTP
{
    [SessionType(SessionType.Ftp, "Ftp")]
    public class FTPSession : BaseFtpSession
    {
        private readonly FtpSettings Settings;

        public FTPSession(FtpSettings settings)
            : base(settings)
        {
            Settings = settings;
        }

        /// <summary>
        /// Returns the same object that was passed to the base constructor.
        /// </summary>
        public override SessionSettings SessionSettings => Settings;
    }

    [SessionType(SessionType.Scp, "Scp")]
    public class SCPSession : BaseFtpSession
    {
        private readonly ScpSettings Settings;

        public SCPSession(ScpSettings settings)
            : base(settings)
        {
            Settings = settings;
        }

        public override SessionSettings SessionSettings => Settings;
    }

    [SessionType(SessionType.Sftp, "Sftp")]
    public class SFTPSession : BaseFtpSession
    {
        private readonly SftpSettings Settings;

        public SFTPSession(SftpSettings settings)
            : base(settings)
        {
            Settings = settings;
        }

        public override SessionSettings SessionSettings => Settings;
    }

    [SessionType(SessionType.WebDav, "WebDav")]
    public class WebDavSession : BaseFtpSession
    {
        private readonly WebDavSettings Settings;

        public WebDavSession(WebDavSettings settings)
            : base(settings)
        {
            Settings = settings;
        }

        public override SessionSettings SessionSettings => Settings;
    }
}
