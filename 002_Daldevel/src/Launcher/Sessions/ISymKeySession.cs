/*
 * A session contract taking key presses and releases as unsigned symKey values.
 */
namespace Daldevel.Launcher.Sessions
{
	public interface ISymKeySession
	{
		bool HandleSymKeyDown(uint symKey);
		bool HandleSymKeyUp(uint symKey);
	}
}
