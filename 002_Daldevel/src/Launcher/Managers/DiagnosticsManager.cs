/*
 * Builds a plain-text error report by putting system details (culture, OS version, launcher
 * running time, working-set memory, installation directory) above the caller's content, and
 * reports whether a network is available. The installation path comes from the injected
 * FileManager. FileManager's abstract base also derives the option file path and the log
 * directory, which is taken from the configured log file setting and is where per-session log
 * files are created on demand.
 */
using System;
using System.Collections.Generic;
using System.Net.NetworkInformation;
using Daldevel.Launcher.DependencyServices;

namespace Daldevel.Launcher.Managers
{
    [DependencyService(typeof(DiagnosticsManager))]
    public class DiagnosticsManager : Manager
    {
        // Fields
        private readonly FileManager fileManager;

        // Constructors
        internal DiagnosticsManager(FileManager fileManager)
        {
            this.fileManager = fileManager;
        }

        // Properties
        protected virtual string OSName => Environment.OSVersion.VersionString;

        /// <summary>
        /// Working set of this process in megabytes, rounded to two decimal places; for example
        /// 157286400 bytes gives "150 MB".
        /// </summary>
        protected virtual string MemoryUsage
        {
            get
            {
                double memorySize = Math.Round(System.Diagnostics.Process.GetCurrentProcess().WorkingSet64 / 1024f / 1024f, 2);
                return $"{memorySize} MB";
            }
        }

        // Methods
        public string GetErrorReportContent(string content)
        {
            var lines = new List<string>();

            AddSystemInfo(lines);

            // The blank separator line is added only when AddSystemInfo produced lines, since an
            // override may add none; in that case the report is just the content.
            if (lines.Count > 0)
            {
                lines.Add(string.Empty);
            }

            lines.Add(content);

            return string.Join(Environment.NewLine, lines);
        }

        /// <summary>
        /// GetIsNetworkAvailable only tells whether some non-loopback interface is up, not whether
        /// any internet host can be reached.
        /// </summary>
        public virtual bool HasInternetConnection()
        {
            return NetworkInterface.GetIsNetworkAvailable();
        }

        protected virtual void AddSystemInfo(List<string> lines)
        {
            lines.Add("Culture: " + System.Globalization.CultureInfo.CurrentCulture.Name);
            lines.Add("OS: " + OSName);
            lines.Add($"Running time: {LauncherApp.Current.RunningTime}");
            lines.Add("MemoryUsage: " + MemoryUsage);
            lines.Add("Installation path: " + this.fileManager.ApplicationDirectory);
        }
    }

    public abstract class FileManager : Manager
    {
        // Fields
        public const string OptionFileName = "Launcher.cfg";

        // Properties
        public abstract string ApplicationDirectory { get; }

        public abstract string OptionDirectory { get; }

        public string OptionFilePath => System.IO.Path.Combine(OptionDirectory, OptionFileName);

        /// <summary>
        /// Directory part of the configured log file path, or an empty string when no log file path
        /// is set.
        /// </summary>
        public string GetLogPath
        {
            get
            {
                if (!string.IsNullOrEmpty(LauncherApp.Current.Get<ApplicationSettingsManager>().Settings.LogFilePath))
                {
                    var logFile = LauncherApp.Current.Get<ApplicationSettingsManager>().Settings.LogFilePath;
                    return System.IO.Path.GetDirectoryName(logFile);
                }
                return string.Empty;
            }
        }

        // Methods
        public string GetLogFile(Api.SessionType sessionType, string sessionName)
        {
            // Produces "{sessionType}_{sessionName}.log". An empty file is created in the log
            // directory only when a directory is configured and the file is missing, and only the
            // bare file name is returned.
            var logFileName = string.Format("{0}_{1}.log", sessionType, sessionName);
            var logDirectory = GetLogPath;
            var logFile = System.IO.Path.Combine(logDirectory, logFileName);

            if (!string.IsNullOrEmpty(logDirectory) && !System.IO.File.Exists(logFile))
            {
                System.IO.File.Create(logFile).Dispose();
            }

            return logFileName;
        }
    }
}
