using System.Security;

namespace Daldevel.Launcher.Misc
{
    /// <summary>
    /// User name, domain and password asked for or confirmed before a session opens.
    /// </summary>
    public class SessionCredentials
    {
        public SessionCredentials(string username, string domain, SecureString password)
        {
            Username = username;
            Domain = domain;
            Password = password;
        }

        public string Username { get; }
        public string Domain { get; }
        public SecureString Password { get; }
    }
}
