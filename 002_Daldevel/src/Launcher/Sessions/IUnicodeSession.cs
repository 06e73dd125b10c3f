/*
 * A session contract that sends one int code and returns a bool result.
 */
namespace Daldevel.Launcher.Sessions
{
    public interface IUnicodeSession
	{
		bool SendUnicode(int code);
    }
}
