using System;
using System.Threading.Tasks;

namespace Daldevel.Launcher.Managers
{
    /// <summary>
    /// Logs the exceptions that no code catches. A failed task that nobody awaited is also shown
    /// to the user; the process goes on.
    /// </summary>
    public abstract class CrashManager : Manager
    {
        private readonly LogManager logManager;
        private readonly UIManager uiManager;

        protected CrashManager(LogManager logManager, UIManager uiManager)
        {
            this.logManager = logManager;
            this.uiManager = uiManager;
        }

        protected override async Task InitializeCoreAsync()
        {
            await base.InitializeCoreAsync();

            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
            TaskScheduler.UnobservedTaskException += TaskScheduler_UnobservedTaskException;
        }

        private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            this.logManager.LogException(e.ExceptionObject as Exception);
        }

        private void TaskScheduler_UnobservedTaskException(object sender, UnobservedTaskExceptionEventArgs e)
        {
            e.SetObserved();
            this.logManager.LogException(e.Exception);
            this.uiManager.ShowErrorWindowAsync(e.Exception);
        }
    }
}
