/*
 * A session contract taking key presses and releases as virtual key codes, each with an extended
 * flag.
 */
namespace Daldevel.Launcher.Sessions
{
	public interface IVirtualKeyCodeSession
	{
		bool HandleVirtualKeyCodeDown(uint virtualKeyCode, bool extended);
		bool HandleVirtualKeyCodeUp(uint virtualKeyCode, bool extended);
	}
}
