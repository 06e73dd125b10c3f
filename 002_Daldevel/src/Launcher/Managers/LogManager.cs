using System;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using Daldevel.Launcher.Logging;
using LiteDB;

namespace Daldevel.Launcher.Managers
{
    /// <summary>
    /// Writes each entry to the log database named by Settings.LogFilePath and reads the entries
    /// back for the logs window. The file is opened for each write, so it can be copied (for an
    /// error report) between writes.
    /// </summary>
    public class LogManager : Manager
    {
        private const string CollectionName = "logs";

        private readonly object fileLock = new object();

        public void LogDebug(string message, [CallerMemberName] string memberName = "", [CallerFilePath] string sourceFilePath = "", [CallerLineNumber] int sourceLineNumber = 0)
        {
            Log(LogType.Debug, message, memberName, sourceFilePath, sourceLineNumber);
        }

        public void LogMessage(string message, [CallerMemberName] string memberName = "", [CallerFilePath] string sourceFilePath = "", [CallerLineNumber] int sourceLineNumber = 0)
        {
            Log(LogType.Message, message, memberName, sourceFilePath, sourceLineNumber);
        }

        public void LogWarning(string message, [CallerMemberName] string memberName = "", [CallerFilePath] string sourceFilePath = "", [CallerLineNumber] int sourceLineNumber = 0)
        {
            Log(LogType.Warning, message, memberName, sourceFilePath, sourceLineNumber);
        }

        public void LogError(string message, [CallerMemberName] string memberName = "", [CallerFilePath] string sourceFilePath = "", [CallerLineNumber] int sourceLineNumber = 0)
        {
            Log(LogType.Error, message, memberName, sourceFilePath, sourceLineNumber);
        }

        /// <summary>
        /// A handled exception (one the caller recovers from, such as a cancelled login) is
        /// written as a warning.
        /// </summary>
        public void LogException(Exception ex, bool handled = false, [CallerMemberName] string memberName = "", [CallerFilePath] string sourceFilePath = "", [CallerLineNumber] int sourceLineNumber = 0)
        {
            Log(handled ? LogType.Warning : LogType.Exception, ex?.ToString(), memberName, sourceFilePath, sourceLineNumber);
        }

        /// <summary>
        /// Appends a time-stamped line to a text file of its own, such as a session's log.
        /// </summary>
        public void LogToFile(string path, string message)
        {
            try
            {
                lock (this.fileLock)
                {
                    File.AppendAllText(path, $"[{DateTime.Now}] {message}{Environment.NewLine}");
                }
            }
            catch (Exception ex)
            {
                LogException(ex, true);
            }
        }

        /// <summary>
        /// Gets the entries of the log database in the order they were written.
        /// </summary>
        public LogEntry[] GetLogEntries()
        {
            var logFilePath = GetLogFilePath();
            if (string.IsNullOrEmpty(logFilePath) || !File.Exists(logFilePath))
            {
                return new LogEntry[0];
            }

            lock (this.fileLock)
            {
                using (var database = OpenDatabase(logFilePath))
                {
                    return database.GetCollection<LogEntry>(CollectionName).FindAll().OrderBy(e => e.Id).ToArray();
                }
            }
        }

        protected virtual void FailedToLogToFile(Exception exception)
        {
        }

        protected virtual void FailedToLogToFile()
        {
        }

        private void Log(LogType logType, string message, string memberName, string sourceFilePath, int sourceLineNumber)
        {
            // Entries made before the settings are loaded have nowhere to go.
            var settings = LauncherApp.Current?.Get<ApplicationSettingsManager>()?.Settings;
            if (settings == null)
            {
                return;
            }

            if (string.IsNullOrEmpty(settings.LogFilePath))
            {
                FailedToLogToFile();
                return;
            }

            var thread = Thread.CurrentThread;
            var entry = new LogEntry(logType, message, DateTime.Now, thread.ManagedThreadId, thread.IsBackground, sourceFilePath, sourceLineNumber, memberName);
            try
            {
                lock (this.fileLock)
                {
                    using (var database = OpenDatabase(settings.LogFilePath))
                    {
                        database.GetCollection<LogEntry>(CollectionName).Insert(entry);
                    }
                }
            }
            catch (Exception ex)
            {
                FailedToLogToFile(ex);
            }
        }

        private string GetLogFilePath()
        {
            return LauncherApp.Current?.Get<ApplicationSettingsManager>()?.Settings?.LogFilePath;
        }

        private static LiteDatabase OpenDatabase(string path)
        {
            // The path is set as a property, so characters such as ';' or '=' in it are not read
            // as connection string options.
            return new LiteDatabase(new ConnectionString { Filename = path });
        }
    }
}
