using System.IO;
using System.Security.Cryptography;
using Microsoft.IdentityModel.Clients.ActiveDirectory;

namespace Daldevel.Launcher.Authentication
{
    /// <summary>
    /// The Azure AD token cache kept in a file (in the ADAL v3 format, protected for the current
    /// user), so a later sign-in can get its token without asking again.
    /// </summary>
    public class FilesBasedAdalV3TokenCache : TokenCache
    {
        private static readonly object fileLock = new object();
        private readonly string filePath;

        public FilesBasedAdalV3TokenCache(string filePath)
        {
            this.filePath = filePath;
            AfterAccess = AfterAccessNotification;
            BeforeAccess = BeforeAccessNotification;
        }

        private void BeforeAccessNotification(TokenCacheNotificationArgs args)
        {
            lock (fileLock)
            {
                if (File.Exists(filePath))
                {
                    DeserializeAdalV3(ProtectedData.Unprotect(File.ReadAllBytes(filePath), null, DataProtectionScope.CurrentUser));
                }
            }
        }

        private void AfterAccessNotification(TokenCacheNotificationArgs args)
        {
            if (HasStateChanged)
            {
                lock (fileLock)
                {
                    File.WriteAllBytes(filePath, ProtectedData.Protect(SerializeAdalV3(), null, DataProtectionScope.CurrentUser));
                    HasStateChanged = false;
                }
            }
        }
    }
}
