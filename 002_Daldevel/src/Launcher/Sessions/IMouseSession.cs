/*
 * Contract for sessions that take mouse input: button presses, releases, pointer moves and wheel
 * scrolls, each with coordinates and a bool result.
 */
using Daldevel.Launcher.Input;

namespace Daldevel.Launcher.Sessions
{
    public interface IMouseSession
    {
        bool HandleMouseDown(MouseButtons buttons, MouseButtons button, int x, int y);
        bool HandleMouseUp(MouseButtons buttons, MouseButtons button, int x, int y);
        bool HandleMouseMove(MouseButtons buttons, int x, int y);
		bool HandleMouseScroll(MouseButtons buttons, int x, int y, int delta);
    }
}
