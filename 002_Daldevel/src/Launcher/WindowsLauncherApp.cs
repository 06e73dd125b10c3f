/*
 * Supplies a Windows launcher app that adds no members of its own and passes its dependencies to
 * LauncherApp.
 */
using Daldevel.Launcher.DependencyServices;
using Daldevel.Launcher.Managers;

namespace Daldevel.Launcher
{
    /// <summary>
    /// Two attributes name both LauncherApp and WindowsLauncherApp as service types.
    /// </summary>
    [DependencyServiceAttribute(typeof(LauncherApp))]
    [DependencyServiceAttribute(typeof(WindowsLauncherApp))]
    public class WindowsLauncherApp : LauncherApp
    {
        /// <summary>
        /// Forwards all four arguments unchanged to the base constructor.
        /// </summary>
        public WindowsLauncherApp(UIManager uiManager, LogManager logManager, WebSourceManager webSourceManager, IDependencyService dependencyService) : base(uiManager, logManager, webSourceManager, dependencyService)
        {
        }
    }
}
