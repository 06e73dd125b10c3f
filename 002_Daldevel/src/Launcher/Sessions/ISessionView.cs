/*
 * The read-only integer Width and Height of a session view.
 */
namespace Daldevel.Launcher.Sessions
{
    public interface ISessionView
	{
		int Width { get; }
		int Height { get; }
	}
}
