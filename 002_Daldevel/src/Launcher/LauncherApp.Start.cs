using System;
using System.Linq;
using System.Threading.Tasks;
using Daldevel.Launcher.DependencyServices;
using Daldevel.Launcher.Helpers;
using Daldevel.Launcher.Managers;
using Daldevel.Launcher.Sources;

namespace Daldevel.Launcher
{
    public abstract partial class LauncherApp
    {
        private readonly UIManager uiManager;
        private readonly LogManager logManager;
        private readonly WebSourceManager webSourceManager;

        protected LauncherApp(UIManager uiManager, LogManager logManager, WebSourceManager webSourceManager, IDependencyService dependencyService)
            : this(dependencyService)
        {
            this.uiManager = uiManager;
            this.logManager = logManager;
            this.webSourceManager = webSourceManager;
        }

        /// <summary>
        /// Runs the three stages of every manager, shows the main window, then does the first
        /// launch, the automatic sign-in, the update check and opens the session named by the
        /// arguments.
        /// </summary>
        public async Task StartAsync(string[] arguments)
        {
            // Each stage starts all managers at once: one manager may wait in a stage for a stage
            // of another (the localization waits for the settings).
            var managers = this.dependencyService.GetAll().OfType<Manager>().ToArray();
            await Task.WhenAll(managers.Select(m => m.PreInitializeAsync()));
            await Task.WhenAll(managers.Select(m => m.InitializeAsync()));
            await Task.WhenAll(managers.Select(m => m.PostInitializeAsync()));

            this.logManager.LogMessage($"Launcher {Get<UpdateManager>().CurrentVersion} started");

            await this.uiManager.ShowMainWindowAsync();

            var applicationSettingsManager = Get<ApplicationSettingsManager>();
            var settings = applicationSettingsManager.Settings;
            if (!settings.IsFirstLaunchCompleted)
            {
                if (await this.uiManager.ShowInitialConnectionWindowAsync())
                {
                    settings.IsFirstLaunchCompleted = true;
                    applicationSettingsManager.SaveSettings();
                }
            }
            else
            {
                await LoginToSavedWebSourceAsync(settings.WebSourceTypeName);
            }

            await CheckForUpdateAsync(settings.SkipUpdateVersion);

            if (arguments?.Length > 0)
            {
                await OpenSessionAsync(arguments);
            }
        }

        /// <summary>
        /// Signs in again, without asking when the saved credentials suffice, to the kind of web
        /// source used last (the saved name is the web source's class name).
        /// </summary>
        private async Task LoginToSavedWebSourceAsync(string webSourceTypeName)
        {
            if (string.IsNullOrEmpty(webSourceTypeName))
            {
                return;
            }

            var type = TypeHelper.GetTypes<WebSource>(t => t.Name == webSourceTypeName).FirstOrDefault();
            if (type != null && this.dependencyService.CreateInstance(type) is WebSource webSource)
            {
                // Off the UI thread: a request that needs a new sign-in waits for it synchronously.
                await Task.Run(() => this.webSourceManager.TryLoginAsync(true, webSource));
            }
        }

        /// <summary>
        /// Shows the update window when a newer version is published, unless the user chose to
        /// skip that version. A failed check is only logged.
        /// </summary>
        private async Task CheckForUpdateAsync(string skipUpdateVersion)
        {
            var updateManager = Get<UpdateManager>();
            try
            {
                Version newVersion = null;
                string downloadUrl = null;
                if (await Task.Run(() => updateManager.CheckNeedsUpdate(out newVersion, out downloadUrl)) && newVersion.ToString() != skipUpdateVersion)
                {
                    await this.uiManager.ShowUpdateManagerWindow(updateManager.CurrentVersion, newVersion, downloadUrl);
                }
            }
            catch (Exception ex)
            {
                this.logManager.LogException(ex, true);
            }
        }
    }
}
