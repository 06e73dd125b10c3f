/*
 * A web source that can trigger sending an SMS code.
 */
namespace Daldevel.Launcher.Sources.Common
{
    public interface ISendSmsTwoFactorWebSource
    {
        void SendSmsCode();
    }
}
