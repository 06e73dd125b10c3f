using System;
using System.Diagnostics;
using System.Threading.Tasks;
using Daldevel.Launcher.DependencyServices;
using Daldevel.Launcher.Managers;

namespace Daldevel.Launcher
{
    /// <summary>
    /// The running launcher: the one access point to the registered services. The start
    /// sequence, which needs the UI and web-source managers, is in LauncherApp.Start.cs.
    /// </summary>
    public abstract partial class LauncherApp
    {
        private readonly IDependencyService dependencyService;
        private readonly Stopwatch runningTime = Stopwatch.StartNew();

        protected LauncherApp(IDependencyService dependencyService)
        {
            this.dependencyService = dependencyService;
            Current = this;
        }

        /// <summary>
        /// The last launcher built; set as soon as its constructor runs.
        /// </summary>
        public static LauncherApp Current { get; private set; }

        public TimeSpan RunningTime => this.runningTime.Elapsed;

        /// <summary>
        /// Gets the service registered under exactly T, or null.
        /// </summary>
        public T Get<T>() where T : class
        {
            return this.dependencyService.Get<T>();
        }

        /// <summary>
        /// Builds a new T from the registered services, or null when its constructor cannot be
        /// satisfied.
        /// </summary>
        public T CreateInstance<T>() where T : class
        {
            return this.dependencyService.CreateInstance<T>();
        }

        /// <summary>
        /// Opens the session that a quick-launch argument names, for example
        /// "launcher://open/dvls?id=&lt;guid&gt;". Also called with the arguments that a second start
        /// hands to this instance.
        /// </summary>
        public Task OpenSessionAsync(string[] arguments)
        {
            // The web sources resolve the entry and the session manager opens it: that path
            // belongs to the web sources and is not written yet.
            Get<LogManager>().LogMessage("Open session requested: " + string.Join(" ", arguments));
            return Task.CompletedTask;
        }
    }
}
