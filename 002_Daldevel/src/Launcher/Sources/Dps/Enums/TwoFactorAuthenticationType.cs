/*
 * Two-factor method identifiers, numbered the same as TwoFactorType, with None at 0.
 */
namespace Daldevel.Launcher.Sources.Dps.Enums
{
    public enum TwoFactorAuthenticationType
    {
        None = 0,
        GoogleAuthenticator = 1,
        Yubikey = 2,
        Email = 3,
        Sms = 4,
        Duo = 5,
        SafeNet = 6,
        AuthAnvil = 7,
        AzureMFA = 8,
        Radius = 9,
        VascoSoap = 10
    }
}
