/*
 * These tests check the log manager writing to the file named by LogFilePath in the registered
 * settings. The first builds WindowsLogManager through the services, writes four entries and reads
 * them back in order. The second uses a LogManager subclass that records its failure callbacks. It
 * points the log at a folder that does not exist, and then at an empty path.
 */
using System;
using System.IO;
using System.Linq;
using Daldevel.Launcher.Logging;
using Daldevel.Launcher.Managers;
using Xunit;

namespace Daldevel.Tests.Core
{
    [Collection(LauncherCollection.Name)]
    public class LogManagerTests
    {
        [Fact]
        public void EntriesAreWrittenToTheSettingsLogFileAndReadBackInOrder()
        {
            using (var launcher = new TestLauncher())
            {
                var settingsManager = launcher.Services.Register<ApplicationSettingsManager>(new MemorySettingsManager());
                settingsManager.Settings.LogFilePath = Path.Combine(launcher.Directory, "logs.db");
                var logManager = launcher.Services.CreateInstance<WindowsLogManager>();

                logManager.LogMessage("started");
                logManager.LogWarning("slow", "Open", "/src/Session.cs", 42);
                // Passing true stores this exception as a Warning, as the expected type list
                // shows; the next call, without it, gives an Exception.
                logManager.LogException(new InvalidOperationException("cancelled"), true);
                logManager.LogException(new InvalidOperationException("broken"));

                var entries = logManager.GetLogEntries();
                Assert.Equal(new[] { LogType.Message, LogType.Warning, LogType.Warning, LogType.Exception }, entries.Select(e => e.LogType).ToArray());
                Assert.Equal("started", entries[0].Message);
                // No member name is passed, so the caller's name, this test method, is filled in.
                Assert.Equal(nameof(EntriesAreWrittenToTheSettingsLogFileAndReadBackInOrder), entries[0].MemberName);
                // The text ends as "[file:line(member)] message", with only the file name kept
                // from the path "/src/Session.cs".
                Assert.EndsWith("[Session.cs:42(Open)] slow", entries[1].ToString());
                Assert.Contains("broken", entries[3].Message);
                // Zip pairs each entry with the next one: ids must strictly rise and times must
                // never go back. For four entries, that makes three pairs.
                Assert.True(entries.Zip(entries.Skip(1), (a, b) => a.Id < b.Id && a.DateTime <= b.DateTime).All(x => x));
            }
        }

        [Fact]
        public void AFailedWriteIsReportedAndDoesNotReachTheCaller()
        {
            using (var launcher = new TestLauncher())
            {
                var settingsManager = launcher.Services.Register<ApplicationSettingsManager>(new MemorySettingsManager());
                // This manager is created directly, yet it is expected to take the log path from
                // the settings manager registered above.
                var logManager = new RecordingLogManager();

                settingsManager.Settings.LogFilePath = Path.Combine(launcher.Directory, "missing", "logs.db");
                logManager.LogError("lost");
                // The folder "missing" does not exist, so the write fails with
                // DirectoryNotFoundException. LogError still returns without throwing.
                Assert.IsType<DirectoryNotFoundException>(logManager.Failure);

                settingsManager.Settings.LogFilePath = "";
                logManager.LogError("lost");
                // An empty path is reported through the overload that has no exception.
                Assert.True(logManager.FailedWithoutException);
                // Neither failed write left an entry behind.
                Assert.Empty(logManager.GetLogEntries());
            }
        }

        private class RecordingLogManager : LogManager
        {
            public Exception Failure { get; private set; }

            public bool FailedWithoutException { get; private set; }

            protected override void FailedToLogToFile(Exception exception) => Failure = exception;

            protected override void FailedToLogToFile() => FailedWithoutException = true;
        }
    }
}
