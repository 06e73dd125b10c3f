/*
 * Extends the base crash handling so that exceptions escaping the WPF UI dispatcher are logged and
 * shown in an error window instead of ending the application.
 */
using Daldevel.Launcher.DependencyServices;
using System;
using System.Security;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;

namespace Daldevel.Launcher.Managers
{
    [DependencyService(typeof(CrashManager))]
    [DependencyService(typeof(WindowsCrashManager))]
    public class WindowsCrashManager : CrashManager
    {
        private readonly LogManager logManager;
        private readonly UIManager uiManager;

        internal WindowsCrashManager(LogManager logManager, UIManager uiManager)
            : base(logManager, uiManager)
        {
            this.logManager = logManager;
            this.uiManager = uiManager;
        }

        protected override async Task InitializeCoreAsync()
        {
            await base.InitializeCoreAsync();

            // Subscribed only after base initialization completes, and needs a running WPF
            // Application.
            Application.Current.DispatcherUnhandledException += CurrentApplication_DispatcherUnhandledException;
        }

        private void CurrentApplication_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            // Marking the exception handled keeps the dispatcher running; the error window task is
            // started but not awaited, so the handler returns at once.
            e.Handled = true;
            logManager.LogException(e.Exception);
            uiManager.ShowErrorWindowAsync(e.Exception);
        }
    }
}
