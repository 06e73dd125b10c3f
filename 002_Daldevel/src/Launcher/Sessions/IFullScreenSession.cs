/*
 * A session whose view can switch to full screen through SetFullScreen.
 */
namespace Daldevel.Launcher.Sessions
{
    public interface IFullScreenSession
    {
        void SetFullScreen();
    }
}
