
/*
 * A subset of server login codes that keeps their numbers: Success 1, the two-factor codes and
 * ForcePasswordChange 36.
 */
namespace Daldevel.Launcher.Sources.Hub.Entities
{
    public enum LoginResult
    {
        Success = 1,
        TwoFactorTypeNotConfigured = 16,
        TwoFactorIsRequired = 21,
        TwoFactorUserIsDenied = 24,
        ForcePasswordChange = 36,
    }
}
