/*
 * Lets a session report its platform as SessionPlatform flag values.
 */
namespace Daldevel.Launcher.Sessions
{
	public interface IMultiPlatformSession
	{
		SessionPlatform SessionPlatform { get; }
	}
}
