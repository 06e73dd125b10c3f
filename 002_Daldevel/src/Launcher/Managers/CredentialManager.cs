using System.Security;

namespace Daldevel.Launcher.Managers
{
    /// <summary>
    /// Stores passwords in the operating system's credential store, under a key such as a host or
    /// user name.
    /// </summary>
    public abstract class CredentialManager : Manager
    {
        protected const string AddedByComment = "Added by Daldevel Launcher";

        public abstract bool TryGetPassword(string key, out SecureString password);

        public abstract bool TryStorePassword(string key, SecureString password);

        public abstract bool TryDeletePassword(string key);
    }
}
