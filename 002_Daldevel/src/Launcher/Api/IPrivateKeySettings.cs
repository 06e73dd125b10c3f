using System.Security;

namespace Daldevel.Launcher.Api
{
    /// <summary>
    /// Settings that may sign in with a private key instead of a password.
    /// </summary>
    public interface IPrivateKeySettings
    {
        PrivateKeyType PrivateKeyType { get; set; }
        SecureString PrivateKeyData { get; set; }
        SecureString PrivateKeyPassphrase { get; set; }
        bool PromtForPrivateKeyPassphrase { get; set; }
    }
}
