using System;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using System.Web;
using Daldevel.Launcher.DependencyServices;
using Daldevel.Launcher.Managers;
using Daldevel.Launcher.Sources;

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
        /// Opens the session that a quick-launch argument names, "launcher://open/dvls?id=&lt;guid&gt;"
        /// or "launcher://open/hub?id=&lt;guid&gt;[&amp;vaultId=&lt;guid&gt;]", from the current web
        /// source, which must be of that kind. Also called with the arguments that a second start
        /// hands to this instance, and by quick launch. Errors are shown to the user.
        /// </summary>
        public async Task OpenSessionAsync(string[] arguments)
        {
            var uiManager = Get<UIManager>();
            try
            {
                var argument = arguments.FirstOrDefault(a => a.StartsWith("launcher://", StringComparison.OrdinalIgnoreCase));
                if (argument == null)
                {
                    Get<LogManager>().LogMessage("No session to open in the arguments: " + string.Join(" ", arguments));
                    return;
                }

                var uri = new Uri(argument);
                var query = HttpUtility.ParseQueryString(uri.Query);
                var id = Guid.Parse(query["id"]);
                Guid.TryParse(query["vaultId"], out var vaultId);

                // The argument's kind is the current source's when the source builds the same
                // scheme, host and path for this id.
                var webSource = Get<WebSourceManager>().CurrentWebSource;
                if (!(webSource is IQuickLaunchWebSource quickLaunch) || new Uri(quickLaunch.CreateQuickLaunchArgument(id)).GetLeftPart(UriPartial.Path) != uri.GetLeftPart(UriPartial.Path))
                {
                    await uiManager.ShowMessageAsync(uri.AbsolutePath.Trim('/') == "hub" ? MsgResources.NotConnectedToHub : MsgResources.NotConnectedToDVLS, MsgResources.ErrorOpeningSession);
                    return;
                }

                var result = await webSource.GetSettingsAsync(id, vaultId);
                if (!result.Succeeded)
                {
                    await uiManager.ShowMessageAsync(result.Details, result.Message);
                    return;
                }

                var sessionManager = Get<SessionManager>();
                var session = sessionManager.CreateSession(result.Data);
                if (session == null)
                {
                    await uiManager.ShowMessageAsync($"{MsgResources.ErrorOpeningSession}: {result.Data.SessionType}", UIResources.lblError);
                    return;
                }

                session.AddComponent(new WebSourceEntryComponent(id));
                // OpenSession waits for dialogs on the main thread: it must not run there.
                await Task.Run(() => sessionManager.OpenSession(session));
            }
            catch (Exception ex)
            {
                Get<LogManager>().LogException(ex, true);
                await uiManager.ShowErrorWindowAsync(ex);
            }
        }
    }
}
