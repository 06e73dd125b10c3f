/*
 * A browser control that runs its script, optionally in auto-login mode, and reports
 * HasJavascript.
 */
namespace Daldevel.Launcher.WebBrowser
{
    public interface IAutoLoginWebBrowserControl
	{
        void ExecuteScript(bool autoLogin = false);

		bool HasJavascript { get; }
    }
}
