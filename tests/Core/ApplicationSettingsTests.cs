/*
 * These tests check how the settings file is saved and loaded. Each TestLauncher brings its own
 * directory; a LogManager and a FileManager pointing at that directory are registered.
 * WindowsApplicationSettingsManager is then built through the service container, and
 * PreInitializeAsync creates and loads the settings. The first test saves changed values and reads
 * them with a second manager. The other two write the options file by hand first, then see which
 * values keep their defaults. Sharing LauncherCollection keeps them from running in parallel with
 * the other tests in that collection.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Daldevel.Launcher.Managers;
using Daldevel.Launcher.Misc;
using Daldevel.Launcher.Sources.Authentication;
using Xunit;

namespace Daldevel.Tests.Core
{
    [Collection(LauncherCollection.Name)]
    public class ApplicationSettingsTests
    {
        [Fact]
        public async Task SavedSettingsAreLoadedAgainWithTheirValues()
        {
            using (var launcher = new TestLauncher())
            {
                var manager = await StartSettingsManagerAsync(launcher);
                // The options file is expected right after the first stage, before any explicit
                // save.
                Assert.True(File.Exists(launcher.Get<FileManager>().OptionFilePath));

                var logID = Guid.NewGuid();
                manager.Settings.WebSourceUrl = "https://dvls.local";
                manager.Settings.WebSourceLoginMethod = LoginMethod.AzureAD;
                manager.Settings.UseActiveX = false;
                manager.Settings.DeferredSessionClosedLog.Add(new DeferredSessionClosedLog { LogID = logID, StartTime = new DateTime(2024, 5, 1, 10, 0, 0) });
                Assert.True(manager.SaveSettings());

                // A second manager on the same launcher gets its values only from the saved file.
                // The file manager is reused, because Get now returns it.
                var loaded = await StartSettingsManagerAsync(launcher);
                Assert.Equal("https://dvls.local", loaded.Settings.WebSourceUrl);
                Assert.Equal(LoginMethod.AzureAD, loaded.Settings.WebSourceLoginMethod);
                Assert.False(loaded.Settings.UseActiveX);
                Assert.Equal(logID, loaded.Settings.DeferredSessionClosedLog[0].LogID);
                Assert.Equal(new DateTime(2024, 5, 1, 10, 0, 0), loaded.Settings.DeferredSessionClosedLog[0].StartTime);
                // Theme was never set, so its default "OS" has to survive the save and load.
                Assert.Equal("OS", loaded.Settings.Theme);
                // The enum is expected in the file as its camelCase name in quotes, with ": "
                // between key and value, not as a number.
                Assert.Contains("\"WebSourceLoginMethod\": \"azureAD\"", File.ReadAllText(launcher.Get<FileManager>().OptionFilePath));
            }
        }

        [Fact]
        public async Task SettingsMissingFromTheFileKeepTheirDefaults()
        {
            using (var launcher = new TestLauncher())
            {
                // The file manager is registered before the manager exists, so that OptionFilePath
                // can be written to first.
                RegisterFileManager(launcher);
                File.WriteAllText(launcher.Get<FileManager>().OptionFilePath, "{ \"Language\": \"de-DE\" }");

                var manager = await StartSettingsManagerAsync(launcher);
                Assert.Equal("de-DE", manager.Settings.Language);
                Assert.Equal("OS", manager.Settings.Theme);
                Assert.True(manager.Settings.UseActiveX);
                // Both directories of FolderFileManager are launcher.Directory, so the default log
                // file is expected there.
                Assert.Equal(Path.Combine(launcher.Directory, "logs.db"), manager.Settings.LogFilePath);
                // A fresh MemorySettingsManager supplies the default UpdateUrl to compare with.
                Assert.Equal(new MemorySettingsManager().Settings.UpdateUrl, manager.Settings.UpdateUrl);
            }
        }

        [Fact]
        public async Task AnUnreadableFileLeavesTheDefaults()
        {
            using (var launcher = new TestLauncher())
            {
                RegisterFileManager(launcher);
                // The JSON breaks off after a key, so it cannot be read.
                File.WriteAllText(launcher.Get<FileManager>().OptionFilePath, "{ \"Language\": ");

                var manager = await StartSettingsManagerAsync(launcher);
                // A second load of the same file reports failure. Language stays null: nothing
                // from the broken file is applied.
                Assert.False(manager.LoadSettings());
                Assert.Null(manager.Settings.Language);
                Assert.Equal("OS", manager.Settings.Theme);
            }
        }

        /// <summary>
        /// Builds the settings manager as the start does and runs its first stage, which creates
        /// and loads the settings.
        /// </summary>
        private static async Task<WindowsApplicationSettingsManager> StartSettingsManagerAsync(TestLauncher launcher)
        {
            // A test that has already registered a file manager, to write the file beforehand,
            // keeps it.
            if (launcher.Get<FileManager>() == null)
            {
                RegisterFileManager(launcher);
            }

            // The container builds the manager, so its constructor dependencies come from the
            // registered services.
            var manager = launcher.Services.CreateInstance<WindowsApplicationSettingsManager>();
            launcher.Services.Register<ApplicationSettingsManager>(manager);
            await manager.PreInitializeAsync();
            return manager;
        }

        private static void RegisterFileManager(TestLauncher launcher)
        {
            launcher.Services.Register<LogManager>(new LogManager());
            launcher.Services.Register<FileManager>(new FolderFileManager(launcher.Directory));
        }

        /// <summary>
        /// Points the application and option directories at the test folder, so every file lands
        /// there.
        /// </summary>
        private class FolderFileManager : FileManager
        {
            private readonly string directory;

            public FolderFileManager(string directory)
            {
                this.directory = directory;
            }

            public override string ApplicationDirectory => this.directory;

            public override string OptionDirectory => this.directory;
        }
    }
}
