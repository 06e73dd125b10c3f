using System.Security;

namespace Daldevel.Launcher.Api
{
    /// <summary>
    /// Settings that connect to a host with a user name and password.
    /// </summary>
    public interface IBaseSettings
    {
        string Hostname { get; set; }
        int Port { get; set; }
        string Username { get; set; }
        SecureString Password { get; set; }
        bool PromptForPassword { get; set; }
    }
}
