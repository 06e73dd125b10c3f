/*
 * A web source that can trigger sending an email code.
 */
namespace Daldevel.Launcher.Sources.Common
{
    public interface ISendEmailTwoFactorWebSource
    {
        void SendEmailCode();
    }
}
