/*
 * Holds the web source the user is logged into and reports session usage to it. Login makes a
 * source current, which raises OnWebSourceChanged, saves the login details and sends close reports
 * left over from earlier. For each session opened from a source entry, an opening report is
 * started and its pending result is kept by session ID. When the session closes, its close report,
 * with the duration in seconds, goes straight to the source if the same username and URL are still
 * logged in; otherwise it is stored in the settings until SendDeferredlogs can deliver it.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Daldevel.Launcher.Api;
using Daldevel.Launcher.DependencyServices;
using Daldevel.Launcher.Extensions;
using Daldevel.Launcher.Helpers;
using Daldevel.Launcher.Misc;
using Daldevel.Launcher.Sessions;
using Daldevel.Launcher.Sources;
using Daldevel.Launcher.Sources.Authentication;

namespace Daldevel.Launcher.Managers
{
    [DependencyService(typeof(WebSourceManager))]
    public class WebSourceManager : Manager
    {    
        public delegate void WebSourceEventHandler(WebSourceManager manager, WebSource source);
        public event WebSourceEventHandler OnWebSourceChanged;

        private WebSource currentWebSource;
        private readonly UIManager uiManager;
        private readonly SessionManager sessionManager;
        private readonly LogManager logManager;
        private readonly ApplicationSettingsManager applicationSettingsManager;
        /// <summary>
        /// The opening log of each open session, by session ID; null when none was made.
        /// </summary>
        private readonly Dictionary<Guid, Task<DeferredSessionClosedLog>> sessionLogs = new Dictionary<Guid, Task<DeferredSessionClosedLog>>();

        internal WebSourceManager(UIManager uiManager, SessionManager sessionManager, LogManager logManager, ApplicationSettingsManager applicationSettingsManager)
        {
            this.uiManager = uiManager;
            this.sessionManager = sessionManager;
            this.logManager = logManager;
            this.applicationSettingsManager = applicationSettingsManager;
            // These subscriptions last for the manager's lifetime; nothing here detaches them.
            sessionManager.OnSessionOpened += SessionManager_OnSessionOpened;
            sessionManager.OnSessionClosed += SessionManager_OnSessionClosed;
        }

        public WebSource CurrentWebSource
        {
            get => currentWebSource;
            private set
            {
                // Order matters: the event fires first, then deferred reports are sent and details
                // are saved, both only for a non-null source, so logging out leaves the saved
                // details untouched.
                currentWebSource = value;
                OnWebSourceChanged?.Invoke(this, value);

                if (value != null)
                    SendDeferredlogs();
                if (currentWebSource != null)
                    SaveWebSourceInfo();
            }
        }

        private void SaveWebSourceInfo()
        {
            applicationSettingsManager.Settings.WebSourceTypeName = CurrentWebSource.GetType().Name;
            applicationSettingsManager.Settings.WebSourceUsername = CurrentWebSource.LoginInfo.Username;
            // Both the current and the last-used login method and URL are written.
            applicationSettingsManager.Settings.WebSourceLoginMethod = applicationSettingsManager.Settings.LastWebSourceLoginMethod = currentWebSource.LoginInfo.LoginMethod;
            applicationSettingsManager.Settings.WebSourceUrl = applicationSettingsManager.Settings.LastWebSourceUrl = currentWebSource.LoginInfo.Url;
            applicationSettingsManager.SaveSettings();
        }

        public async Task<TWebSource> TryLoginAsync<TWebSource>(bool automatic) where TWebSource : WebSource
        {
            await uiManager.CreateAuthProcessHandlerAsync(automatic);
            var webSource = LauncherApp.Current.CreateInstance<TWebSource>();
            // Returns the created source only when login succeeds, otherwise null.
            return await TryLoginAsync(automatic, webSource) ? webSource : default;
        }

        public virtual async Task<bool> TryLoginAsync(bool automatic, WebSource webSource)
        {
            var authHandler = await uiManager.CreateAuthProcessHandlerAsync(automatic);
            var result = await webSource.LoginAsync(authHandler);
            if (result.Succeeded)
            {
                // Becoming current sends the deferred reports and saves the settings.
                CurrentWebSource = webSource;
                return true;
            }
            if (result.Exception != null)
            {
                // Cancellation, shown by either exception type or the handler's token, is only
                // logged. Other exceptions are shown in the error window, and a failure without an
                // exception returns false silently.
                if (result.Exception is Sources.Authentication.CancellationException || result.Exception is System.Threading.Tasks.TaskCanceledException || authHandler.CancellationToken.IsCancellationRequested)
                {
                    logManager.LogException(result.Exception, true);
                    return false;
                }
                await uiManager.ShowErrorWindowAsync(result.Exception);
            }
            return false;
        }

        private void SendDeferredlogs()
        {
            if (CurrentWebSource != null)
            {
                if (applicationSettingsManager.Settings.DeferredSessionClosedLog?.Count > 0)
                {
                    List<DeferredSessionClosedLog> closedLog = new List<DeferredSessionClosedLog>();
                    foreach (var log in applicationSettingsManager.Settings.DeferredSessionClosedLog)
                    {
                        // A stored report is sent only to the same username and URL it was opened
                        // under, only when the source keeps session logs, and only once the
                        // session is no longer open.
                        if (log.WebSourceUsername == CurrentWebSource?.LoginInfo.Username)
                        {
                            if (log.WebSourceUrl == CurrentWebSource?.LoginInfo.Url)
                            {
                                if (CurrentWebSource is Sources.ILogSessionStateWebSource webSource && !sessionManager.IsSessionOpened(log.SessionID))
                                {
                                    // The duration runs to now, not to the close: a report started
                                    // at 10:00:00 and sent at 10:05:30 gives 330 seconds.
                                    var duration = DateTime.Now - log.StartTime;
                                    webSource.LogSessionClosedAsync(log.LogID, (int)duration.TotalSeconds);
                                    closedLog.Add(log);
                                }
                            }
                        }
                    }

                    // Sent entries are removed after the loop, since the list can't change while
                    // it is enumerated.
                    foreach (var log in closedLog)
                    {
                        applicationSettingsManager.Settings.DeferredSessionClosedLog.Remove(log);
                    }

                    // The settings are saved whenever the list had entries, even if none were
                    // sent.
                    applicationSettingsManager.SaveSettings();
                }
            }
        }

        /// <summary>
        /// A session opened from an entry of the current source is logged to it, when it keeps
        /// session logs.
        /// </summary>
        private void SessionManager_OnSessionOpened(Session session)
        {
            var entry = session.GetComponent<WebSourceEntryComponent>();
            if (entry != null && CurrentWebSource is ILogSessionStateWebSource webSource)
            {
                // The task is stored without awaiting, so the close handler can wait for an
                // opening report still in flight; the lock guards every access to the dictionary.
                lock (sessionLogs)
                    sessionLogs[session.ID] = LogSessionOpenedAsync(webSource, CurrentWebSource.LoginInfo, session.ID, entry.EntryId);
            }
        }

        private async Task<DeferredSessionClosedLog> LogSessionOpenedAsync(ILogSessionStateWebSource webSource, WebSourceLoginInfo loginInfo, Guid sessionID, Guid entryID)
        {
            try
            {
                // StartTime is assigned before the opening call is awaited, so the duration
                // includes that call's time.
                return new DeferredSessionClosedLog
                {
                    WebSourceUsername = loginInfo.Username,
                    WebSourceUrl = loginInfo.Url,
                    SessionID = sessionID,
                    StartTime = DateTime.Now,
                    LogID = await webSource.LogSessionOpenedAsync(entryID)
                };
            }
            catch (Exception ex)
            {
                // A failed opening report yields null, and the close handler then reports nothing.
                logManager.LogException(ex, true);
                return null;
            }
        }

        /// <summary>
        /// The close goes to the source the opening was logged to while it is current; else, or
        /// when it cannot be sent, it is kept in the settings until that login comes back.
        /// </summary>
        private async void SessionManager_OnSessionClosed(Session session)
        {
            Task<DeferredSessionClosedLog> openingLog;
            lock (sessionLogs)
            {
                // Sessions without a stored opening report, such as those not opened from a source
                // entry, are ignored; removing the entry inside the lock keeps the same close from
                // being handled twice.
                if (!sessionLogs.TryGetValue(session.ID, out openingLog))
                    return;
                sessionLogs.Remove(session.ID);
            }

            // The await happens outside the lock, since a lock block can't contain an await.
            var log = await openingLog;
            if (log == null)
                return;

            try
            {
                // The close goes straight to the source only when it keeps logs and the same
                // username and URL are logged in.
                if (CurrentWebSource is ILogSessionStateWebSource webSource && CurrentWebSource.LoginInfo?.Username == log.WebSourceUsername && CurrentWebSource.LoginInfo?.Url == log.WebSourceUrl)
                {
                    await webSource.LogSessionClosedAsync(log.LogID, (int)(DateTime.Now - log.StartTime).TotalSeconds);
                    return;
                }
            }
            catch (Exception ex)
            {
                logManager.LogException(ex, true);
            }

            applicationSettingsManager.Settings.DeferredSessionClosedLog.Add(log);
            applicationSettingsManager.SaveSettings();
        }

        public async Task LogoutAsync()
        {
            if (CurrentWebSource == null)
                return;
            // The source is cleared before the logout call, so handlers see no source and closes
            // that come in later are deferred.
            var webSource = currentWebSource;
            CurrentWebSource = null;
            await webSource.LogoutAsync();
        }

    }
}
