/*
 * BaseSshSettings and FtpSettings implement this with plain auto-properties, so nothing ties the
 * other gateway members to UseOverSsh. PrivateKeyTypeOverSsh uses the same PrivateKeyType enum as
 * IPrivateKeySettings.
 */
using System.Security;

namespace Daldevel.Launcher.Api
{
    /// <summary>
    /// Settings that may reach their host through an SSH gateway.
    /// </summary>
    public interface IOverSshSettings
    {
        bool UseOverSsh { get; set; }
        string HostOverSsh { get; set; }
        int PortOverSsh { get; set; }
        string UsernameOverSsh { get; set; }
        SecureString PasswordOverSsh { get; set; }
        bool PromptForPasswordOverSsh { get; set; }
        PrivateKeyType PrivateKeyTypeOverSsh { get; set; }
        SecureString PrivateKeyDataOverSsh { get; set; }
        SecureString PrivateKeyPassphraseOverSsh { get; set; }
        bool PromptForPassPhraseOverSsh { get; set; }
    }
}
