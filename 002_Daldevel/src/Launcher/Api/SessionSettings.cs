namespace Daldevel.Launcher.Api
{
    /// <summary>
    /// What a session needs to open. SessionType is fixed by the subclass and picks the session
    /// class; in JSON it also picks the subclass (see Serialization.SessionSettingsConverter).
    /// </summary>
    public abstract class SessionSettings
    {
        protected SessionSettings(SessionType sessionType)
        {
            SessionType = sessionType;
        }

        public SessionType SessionType { get; }

        public string Name { get; set; }

        /// <summary>
        /// The entry name, or the host when the entry has no name.
        /// </summary>
        public string DisplayName => string.IsNullOrEmpty(Name) ? (this as IBaseSettings)?.Hostname : Name;
    }
}
