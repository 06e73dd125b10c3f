using System;
using System.Threading.Tasks;
using System.Windows;
using Daldevel.Launcher.DependencyServices;

namespace Daldevel.Launcher.Managers
{
    /// <summary>
    /// Runs work on the WPF application's dispatcher thread.
    /// </summary>
    [DependencyService(typeof(ThreadManager))]
    [DependencyService(typeof(WindowsThreadManager))]
    public class WindowsThreadManager : ThreadManager
    {
        protected override void InvokeOnMainThreadCore(Action action)
        {
            Application.Current.Dispatcher.Invoke(action);
        }

        protected override T InvokeOnMainThreadCore<T>(Func<T> action)
        {
            return Application.Current.Dispatcher.Invoke(action);
        }

        protected override Task InvokeOnMainThreadCoreAsync(Action action)
        {
            return Application.Current.Dispatcher.InvokeAsync(action).Task;
        }

        protected override Task<T> InvokeOnMainThreadCoreAsync<T>(Func<T> action)
        {
            return Application.Current.Dispatcher.InvokeAsync(action).Task;
        }
    }
}
