/*
 * Runs a whole launcher start with a recording UI and checks which windows it opens, and in what
 * order. StartAsync wires a fresh dependency service with a settings manager whose LoadSettings
 * writes a local products file. That file publishes a version one minor step above the running
 * assembly, so an update is always on offer. The skip-version argument also decides whether the
 * run counts as a first launch. The first test passes null and expects the first-connection and
 * update windows after the main window. The second skips that version and expects only the main
 * window.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security;
using System.Threading.Tasks;
using Daldevel.Launcher;
using Daldevel.Launcher.DependencyServices;
using Daldevel.Launcher.Managers;
using Daldevel.Launcher.Misc;
using Daldevel.Launcher.Sources.Authentication;
using Xunit;

namespace Daldevel.Tests.Core
{
    [Collection(LauncherCollection.Name)]
    public class StartTests
    {
        [Fact]
        public async Task TheFirstStartRunsTheStagesThenShowsTheMainWindowTheFirstConnectionAndTheUpdate()
        {
            using (var folder = new TestLauncher())
            {
                var ui = new RecordingUIManager();
                // A null skip version makes LoadSettings mark the first launch as not completed,
                // so the first-connection window is expected; afterwards the start must have set
                // the flag to true.
                var settingsManager = await StartAsync(folder, ui, null);

                Assert.Equal(new[] { "main window", "first connection", "update to " + NextVersion(), }, ui.Calls.ToArray());
                Assert.True(settingsManager.Settings.IsFirstLaunchCompleted);
            }
        }

        [Fact]
        public async Task ASkippedVersionIsNotOfferedAgain()
        {
            using (var folder = new TestLauncher())
            {
                var ui = new RecordingUIManager();
                // Skipping exactly the published version also marks the first launch as done, so
                // neither the first-connection window nor the update window should appear.
                await StartAsync(folder, ui, NextVersion().ToString());

                Assert.Equal(new[] { "main window" }, ui.Calls.ToArray());
            }
        }

        private static Version NextVersion()
        {
            var version = typeof(UpdateManager).Assembly.GetName().Version;
            return new Version(version.Major, version.Minor + 1, 0, 0);
        }

        /// <summary>
        /// Starts a launcher whose localization, registered first, waits in its first stage for
        /// the settings; a newer version is published.
        /// </summary>
        private static async Task<ApplicationSettingsManager> StartAsync(TestLauncher folder, RecordingUIManager ui, string skipUpdateVersion)
        {
            var services = new DependencyService();
            var settingsManager = new StartSettingsManager(skipUpdateVersion, folder.Directory);
            services.Register(new LocalizationManager(settingsManager));
            services.Register<ApplicationSettingsManager>(settingsManager);
            services.Register<UIManager>(ui);
            var logManager = services.Register(new LogManager());
            // UpdateManager is created after settings, UI and log are registered, so it is built
            // over these test instances.
            services.Register(services.CreateInstance<UpdateManager>());
            var launcher = new StartLauncher(ui, logManager, services);

            var start = launcher.StartAsync(new string[0]);
            // Guards against a hung start: if the 20-second delay finishes first, WhenAny returns
            // the delay and Assert.Same fails instead of the test waiting forever.
            Assert.Same(start, await Task.WhenAny(start, Task.Delay(TimeSpan.FromSeconds(20))));
            await start;
            return settingsManager;
        }

        private class StartLauncher : LauncherApp
        {
            public StartLauncher(UIManager uiManager, LogManager logManager, IDependencyService dependencyService)
                : base(uiManager, logManager, null, dependencyService)
            {
            }
        }

        /// <summary>
        /// The start calls LoadSettings, so this override is where the test's update source and
        /// first-launch state are put in place.
        /// </summary>
        private class StartSettingsManager : MemorySettingsManager
        {
            private readonly string skipUpdateVersion;
            private readonly string directory;

            public StartSettingsManager(string skipUpdateVersion, string directory)
            {
                this.skipUpdateVersion = skipUpdateVersion;
                this.directory = directory;
            }

            public override bool LoadSettings()
            {
                var productsFile = Path.Combine(this.directory, "products.htm");
                // Writes the products file in the Key=Value line form that the update check reads,
                // with the computed next version.
                File.WriteAllText(productsFile, $"Launcher.Version={NextVersion()}\nLauncher.Url=https://downloads.invalid/Launcher.msi\n");
                Settings.UpdateUrl = new Uri(productsFile).AbsoluteUri;
                Settings.SkipUpdateVersion = this.skipUpdateVersion;
                // The first launch counts as done only when a version is being skipped, which
                // keeps the first-connection window out of the skip test.
                Settings.IsFirstLaunchCompleted = this.skipUpdateVersion != null;
                return true;
            }
        }

        /// <summary>
        /// Records the three windows a start can open. Every other UI request throws
        /// NotSupportedException, so any unexpected prompt during start raises an error instead of
        /// passing silently.
        /// </summary>
        private class RecordingUIManager : UIManager
        {
            public List<string> Calls { get; } = new List<string>();

            public override Task ShowMainWindowAsync()
            {
                Calls.Add("main window");
                return Task.CompletedTask;
            }

            public override Task<bool> ShowInitialConnectionWindowAsync()
            {
                Calls.Add("first connection");
                // Answers the first-connection window with true so the start carries on to the
                // update window.
                return Task.FromResult(true);
            }

            public override Task ShowUpdateManagerWindow(Version currentVersion, Version newVersion, string downloadUrl)
            {
                Calls.Add("update to " + newVersion);
                return Task.CompletedTask;
            }

            public override Task<SecureString> GetPasswordAsync() => throw new NotSupportedException();
            public override Task<SecureString> GetCustomPasswordAsync(string passwordType) => throw new NotSupportedException();
            public override Task<WaykPfpResult> GetWaykPromptForPermissionAsync() => throw new NotSupportedException();
            public override Task<SessionCredentials> GetSessionCredentialsAsync(SessionCredentials actualCredentials, bool domainIsSupported) => throw new NotSupportedException();
            public override Task ShowMessageAsync(string message, string title) => throw new NotSupportedException();
            public override Task ShowErrorWindowAsync(Exception ex) => throw new NotSupportedException();
            public override Task ShowSendErrorReportWindowAsync(Exception ex) => throw new NotSupportedException();
            public override Task<string> GetFilename() => throw new NotSupportedException();
            public override Task<IWebSourceAuthProcessHandler> CreateAuthProcessHandlerAsync(bool automatic) => throw new NotSupportedException();
        }
    }
}
