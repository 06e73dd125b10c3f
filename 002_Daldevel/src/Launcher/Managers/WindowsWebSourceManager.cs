/*
 * Defines a Windows web source manager that adds no members of its own and keeps all base
 * behaviour unchanged.
 */
using Daldevel.Launcher.Managers;

namespace Daldevel.Launcher.Managers
{
    public class WindowsWebSourceManager : WebSourceManager
    {
        /// <summary>
        /// Being internal, it can only be created from within this assembly, and it passes all four
        /// managers unchanged to the base constructor.
        /// </summary>
        internal WindowsWebSourceManager(UIManager uiManager, SessionManager sessionManager, LogManager logManager, ApplicationSettingsManager applicationSettingsManager)
            : base(uiManager, sessionManager, logManager, applicationSettingsManager)
        {
        }
    }
}
