using System;
using System.Collections.Generic;
using System.Security;
using Daldevel.Launcher.Api;
using System.IO;
using System.Threading.Tasks;
using Daldevel.Launcher;
using Daldevel.Launcher.DependencyServices;
using Daldevel.Launcher.Managers;
using Daldevel.Launcher.Misc;
using Daldevel.Launcher.Settings;
using Xunit;

namespace Daldevel.Tests.Core
{
    /// <summary>
    /// The tests that set LauncherApp.Current, a static, run one after another.
    /// </summary>
    [CollectionDefinition(Name)]
    public class LauncherCollection
    {
        public const string Name = "LauncherApp.Current";
    }

    /// <summary>
    /// A launcher over a dependency service of the test's own, with a folder of its own.
    /// </summary>
    public class TestLauncher : LauncherApp, IDisposable
    {
        public TestLauncher() : this(new DependencyService())
        {
        }

        private TestLauncher(DependencyService dependencyService) : base(dependencyService)
        {
            Services = dependencyService;
            Directory = Path.Combine(Path.GetTempPath(), "launcher-tests-" + Guid.NewGuid().ToString("N"));
            System.IO.Directory.CreateDirectory(Directory);
        }

        public DependencyService Services { get; }

        public string Directory { get; }

        public void Dispose()
        {
            System.IO.Directory.Delete(Directory, true);
        }
    }

    /// <summary>
    /// Settings kept in memory, for the managers that only read them.
    /// </summary>
    public class MemorySettingsManager : ApplicationSettingsManager
    {
        public MemorySettingsManager()
        {
            Settings = new MemorySettings();
        }

        public override bool LoadSettings() => true;

        public override bool SaveSettings() => true;

        protected override OpenSourceLicense[] CreateOpenSourceItemList() => new OpenSourceLicense[0];

        protected override ApplicationSettings CreateSettings() => new MemorySettings();

        private class MemorySettings : ApplicationSettings
        {
        }
    }

    /// <summary>
    /// Runs "main thread" work on the calling thread, for managers used without WPF.
    /// </summary>
    public class InlineThreadManager : ThreadManager
    {
        public override bool IsMainThread => true;
        protected override void InvokeOnMainThreadCore(Action action) => action();
        protected override T InvokeOnMainThreadCore<T>(Func<T> action) => action();
        protected override Task InvokeOnMainThreadCoreAsync(Action action) => Task.Run(action);
        protected override Task<T> InvokeOnMainThreadCoreAsync<T>(Func<T> action) => Task.Run(action);
    }

    /// <summary>
    /// The credential store, in memory (the Windows one calls advapi32).
    /// </summary>
    public class MemoryCredentialManager : CredentialManager
    {
        public Dictionary<string, string> Passwords { get; } = new Dictionary<string, string>();

        public override bool TryGetPassword(string key, out SecureString password)
        {
            password = Passwords.TryGetValue(key, out var text) ? SecureStringHelper.FromString(text) : null;
            return password != null;
        }

        public override bool TryStorePassword(string key, SecureString password)
        {
            Passwords[key] = SecureStringHelper.ToString(password);
            return true;
        }

        public override bool TryDeletePassword(string key) => Passwords.Remove(key);
    }
}
