/*
 * Two-factor method codes, numbered exactly as in TwoFactorAuthenticationType, so values carry
 * over by cast.
 */
namespace Daldevel.Launcher.TwoFactor
{
    public enum TwoFactorType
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
        VascoSoap = 10,
    }
}
