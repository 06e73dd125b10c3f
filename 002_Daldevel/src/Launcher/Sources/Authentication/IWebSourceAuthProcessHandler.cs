/*
 * Contract for the interactive side of a web source login. The source calls into it to get a URL,
 * a choice of login method, credentials, two-factor codes and a master key, and to show errors.
 * BeginAsync and EndAsync take the WebSource being processed, and CancellationToken is exposed for
 * cancelling pending work.
 */
using Daldevel.Launcher.TwoFactor.Duo;
using System.Security;
using System.Threading;
using System.Threading.Tasks;

namespace Daldevel.Launcher.Sources.Authentication
{
    public interface IWebSourceAuthProcessHandler
    {
        CancellationToken CancellationToken { get; }

        Task BeginAsync(WebSource webSource);
        Task EndAsync(WebSource webSource);
        Task ShowErrorAsync(string message);
        Task<string> GetUrlAsync();
        Task<LoginMethod> GetLoginMethodAsync(LoginMethod[] availableLoginMethods);
        Task<BasicCredentials> GetBasicCredentialsAsync();
        Task<AzureADCredentials> GetAzureADCredentialsAsync(AzureADAuthenticationParameters parameters);
        Task<string> GetGoogleAuthenticatorCodeAsync();
        Task<string> GetYubikeyCodeAsync();
        Task<string> GetSmsCodeAsync();
        Task<string> GetEmailCodeAsync();
        Task<SecureString> GetMasterKeyAsync();
        Task<DuoTwoFactorDeviceChoice> GetDuoDeviceAsync(DuoTwoFactorDevice[] devices);
        Task<string> GetDuoSmsCodeAsync();
        /// <summary>
        /// Unlike the other members, this one is synchronous and returns its credentials directly.
        /// </summary>
        DaldevelLoginCredentials GetDaldevelLoginCredentials(DaldevelLoginAuthenticationParameters parameters);
    }
}
