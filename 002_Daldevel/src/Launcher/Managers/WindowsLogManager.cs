/*
 * Reports failures of file logging to the Windows Application event log as warnings. Each warning
 * names the log file path read from the settings manager at the moment of failure.
 */
using Daldevel.Launcher.DependencyServices;
using System;
using System.Diagnostics;
using System.Security;

namespace Daldevel.Launcher.Managers
{
    [DependencyService(typeof(LogManager))]
    [DependencyService(typeof(WindowsLogManager))]
    internal class WindowsLogManager : LogManager
    {
        protected override void FailedToLogToFile(Exception exception)
        {
            LogToEventViewer($"Failed to log to file {LauncherApp.Current.Get<ApplicationSettingsManager>().Settings.LogFilePath}, {exception.Message}", EventLogEntryType.Warning, EventLogID.FailedToLogToFileWithException);
        }

        protected override void FailedToLogToFile()
        {
            LogToEventViewer($"Failed to log to file {LauncherApp.Current.Get<ApplicationSettingsManager>().Settings.LogFilePath}", EventLogEntryType.Warning, EventLogID.FailedToLogToFile);
        }

        private void LogToEventViewer(string logMessage, EventLogEntryType eventLogEntryType, EventLogID eventID)
        {
            using (var eventLogger = new EventLog("Application"))
            {
                // A new EventLog is opened for each message and disposed right after; the source
                // chosen here labels the entry in the viewer.
                eventLogger.Source = CreateEventSource("Daldevel Launcher");

                eventLogger.WriteEntry(logMessage, eventLogEntryType, (int)eventID);
            }
        }

        private string CreateEventSource(string eventSource)
        {
            try
            {
                // Checking or registering a source needs rights to the event log configuration.
                // Without them, the SecurityException makes the log name itself the source, so the
                // write is still attempted.
                if (!EventLog.SourceExists(eventSource))
                {
                    EventLog.CreateEventSource(eventSource, "Application");
                }
            }
            catch (SecurityException)
            {
                eventSource = "Application";
            }

            return eventSource;
        }
    }
}
