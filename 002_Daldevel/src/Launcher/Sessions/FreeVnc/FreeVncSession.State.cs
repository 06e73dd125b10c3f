/*
 * Decides whether the session is in a state that may drive the connection.
 */
namespace Daldevel.Launcher.Sessions.FreeVnc
{
    public partial class FreeVncSession
    {
        private bool Running()
        {
            var state = State;
            return state > SessionState.Connecting && state < SessionState.Closing;
        }
    }
}
