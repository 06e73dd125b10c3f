using System.Security;

namespace Daldevel.Launcher.Api
{
    /// <summary>
    /// Common base of the settings that connect to a host with credentials.
    /// </summary>
    public abstract class BaseSettings : SessionSettings, IBaseSettings
    {
        protected BaseSettings(SessionType sessionType) : base(sessionType)
        { }

        public string Hostname { get; set; }
        public int Port { get; set; }
        public string Username { get; set; }
        public SecureString Password { get; set; }
        public bool PromptForPassword { get; set; }
    }
}
