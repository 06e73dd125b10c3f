/*
 * Immutable user name and password pair; the password is held as a SecureString and set once by
 * the constructor.
 */
using System.Security;

namespace Daldevel.Launcher.Sources.Authentication
{
    public class BasicCredentials
    {
        public BasicCredentials(string username, SecureString password)
        {
            Username = username;
            Password = password;
        }

        public string Username { get; }
        public SecureString Password { get; }
    }
}
