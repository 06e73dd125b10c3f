/*
 * A session that reports whether it can send Ctrl+Alt+Delete, and sends it.
 */
namespace Daldevel.Launcher.Sessions
{
    public interface ISendCtrlAltDeleteSession
    {
        bool CanSendCtrlAltDelete { get; }
        void SendCtrlAltDelete();
    }
}
