namespace Daldevel.Launcher.Api
{
    /// <summary>
    /// TFTP has no sign-in, so these settings carry a host but no credentials.
    /// </summary>
    public class TftpSettings : SessionSettings
    {
        public TftpSettings() : base(SessionType.Tftp)
        { }

        public string Hostname { get; set; }
        public int Port { get; set; }
        public string LocalPath { get; set; }
        public bool ShowLocalFiles { get; set; }
        public bool Verbose { get; set; }
        public bool ShowLogs { get; set; }
        public bool LogToFiles { get; set; }
        public string LogFilePath { get; set; }
    }
}
