namespace Daldevel.Launcher.Api
{
    /// <summary>
    /// A TeamViewer partner id and password. No session class opens it.
    /// </summary>
    public class TeamViewerSettings : BaseSettings
    {
        public TeamViewerSettings() : base(SessionType.TeamViewer)
        { }

        public string ID { get; set; }
        public int ConnectionType { get; set; }
        public int WaitTime { get; set; }
    }
}
