/*
 * A contract for opening a session from a string array of parameters and for showing the main
 * window.
 */
namespace Daldevel.Launcher.Remoting
{
    public interface IRemotingProxy
    {
        void OpenSession(string[] parameters);

        void ShowMainWindow();
    }
}
