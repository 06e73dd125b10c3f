/*
 * A session contract taking key presses and releases as scan codes, each with an extended flag.
 */
namespace Daldevel.Launcher.Sessions
{
	public interface IScanCodeSession
	{
        bool HandleScanCodeDown(uint scanCode, bool extended);
        bool HandleScanCodeUp(uint scanCode, bool extended);
	}
}
