/*
 * Tests UpdateManager.CheckNeedsUpdate against a products file in the test's temporary folder.
 * CreateUpdateManager registers in-memory settings, builds the manager, and writes the file with a
 * version derived from the manager's CurrentVersion. It then points UpdateUrl at that file. The
 * file holds only the version and a download URL.
 */
using System;
using System.IO;
using Daldevel.Launcher.Managers;
using Xunit;

namespace Daldevel.Tests.Core
{
    [Collection(LauncherCollection.Name)]
    public class UpdateManagerTests
    {
        [Fact]
        public void ANewerPublishedVersionIsReportedWithItsWholeDownloadUrl()
        {
            using (var launcher = new TestLauncher())
            {
                var updateManager = CreateUpdateManager(launcher, v => new Version(v.Major, v.Minor, v.Build + 1, 0));

                Assert.True(updateManager.CheckNeedsUpdate(out var newVersion, out var downloadUrl));
                Assert.Equal(new Version(updateManager.CurrentVersion.Major, updateManager.CurrentVersion.Minor, updateManager.CurrentVersion.Build + 1, 0), newVersion);
                // The download URL comes back whole, with its query string.
                Assert.Equal("https://downloads.invalid/get?file=Launcher.msi", downloadUrl);
            }
        }

        [Fact]
        public void TheRunningVersionIsNotNewer()
        {
            using (var launcher = new TestLauncher())
            {
                // The identity function publishes the running version itself, which must not count
                // as an update; the published version is still handed out.
                var updateManager = CreateUpdateManager(launcher, v => v);

                Assert.False(updateManager.CheckNeedsUpdate(out var newVersion, out _));
                Assert.Equal(updateManager.CurrentVersion, newVersion);
            }
        }

        /// <summary>
        /// Publishes the version computed from the running one in a products file that the
        /// UpdateUrl setting names.
        /// </summary>
        private static UpdateManager CreateUpdateManager(TestLauncher launcher, Func<Version, Version> publishedVersion)
        {
            // Settings are registered before the manager is created, so the UpdateUrl set further
            // down is the one the manager reads.
            var settingsManager = launcher.Services.Register<ApplicationSettingsManager>(new MemorySettingsManager());
            var updateManager = launcher.Services.CreateInstance<UpdateManager>();

            var productsFile = Path.Combine(launcher.Directory, "products.htm");
            // CurrentVersion is read from the manager, so the published version always stays
            // relative to the assembly under test.
            File.WriteAllText(productsFile, "Launcher.Version=" + publishedVersion(updateManager.CurrentVersion) + "\r\n"
                + "Launcher.Url=https://downloads.invalid/get?file=Launcher.msi\r\n");
            // The URL is set after the manager exists; the check picks it up only when
            // CheckNeedsUpdate runs.
            settingsManager.Settings.UpdateUrl = new Uri(productsFile).AbsoluteUri;
            return updateManager;
        }
    }
}
