/*
 * Creates, opens and tracks sessions. At construction every Session subclass carrying
 * SessionTypeAttribute is registered under each session type it declares. CreateSession turns a
 * host:port hostname into separate host and port, builds the first matching class with the
 * settings and subscribes to its state changes. OpenSession then asks for missing credentials on
 * the main thread before calling Open. State changes do the rest: Opening raises OnSessionOpening
 * and wires display resizes and file transfers, Opened adds internal sessions to the tracked
 * dictionary, and Closed removes them and detaches the handler. Only InternalSession instances are
 * tracked, so Sessions, GetSession and IsSessionOpened never see other sessions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Daldevel.Launcher.Api;
using Daldevel.Launcher.DependencyServices;
using Daldevel.Launcher.Extensions;
using Daldevel.Launcher.Helpers;
using Daldevel.Launcher.Misc;
using Daldevel.Launcher.Sessions;
using Newtonsoft.Json;

namespace Daldevel.Launcher.Managers
{
    [DependencyService(typeof(SessionManager))]
    public class SessionManager : Manager
    {
        private readonly FileTransferManager fileTransferManager;
        private readonly UIManager uiManager;
        private readonly LogManager logManager;
        private readonly ThreadManager threadManager;

        /// <summary>
        /// Maps each session type to every class registered for it, in discovery order; a class
        /// with several attributes appears under each of its types.
        /// </summary>
        private readonly Dictionary<SessionType, List<Type>> sessionTypes = new Dictionary<SessionType, List<Type>>();
        /// <summary>
        /// Tracked internal sessions keyed by ID, held from their Opened state change until their
        /// Closed one.
        /// </summary>
        private readonly Dictionary<Guid, InternalSession> sessions = new Dictionary<Guid, InternalSession>();

        internal SessionManager(FileTransferManager fileTransferManager, UIManager uiManager, LogManager logManager, ThreadManager threadManager)
        {           
            var exportedTypes = TypeHelper.GetTypes<Session>(t => Attribute.IsDefined(t, typeof(SessionTypeAttribute)));
            foreach (var type in exportedTypes)
            {
                var attributes = type.GetCustomAttributes<SessionTypeAttribute>(false);
                foreach (var attribute in attributes)
                {
                    if (!sessionTypes.ContainsKey(attribute.SessionType))
                        sessionTypes.Add(attribute.SessionType, new List<Type>());
                    sessionTypes[attribute.SessionType].Add(type);
                }
            }

            this.fileTransferManager = fileTransferManager;
            this.uiManager = uiManager;
            this.logManager = logManager;
            this.threadManager = threadManager;
        }

        #region Events

        public delegate void SessionEventHandler(Session session);

        public event SessionEventHandler OnSessionClosed;
        public event SessionEventHandler OnSessionClosing;
        public event SessionEventHandler OnSessionOpened;
        public event SessionEventHandler OnSessionOpening;

        #endregion

        #region Properties 

        /// <summary>
        /// Returns a snapshot array, so a caller can close sessions while it iterates the result.
        /// </summary>
        public InternalSession[] Sessions => sessions.Values.ToArray();

        #endregion
        #region Session actions

        public void CloseAll()
        {
            // Iterates a copy because a session reaching Closed is removed from the dictionary,
            // and a Dictionary must not change while it is enumerated.
            foreach (var session in sessions.ToArray())
                session.Value.Close();
        }

        public void CloseAllButThis(Session excludedSession)
        {
            // Uses the same snapshot as CloseAll; the excluded session is skipped by a !=
            // comparison and stays open.
            foreach (var session in sessions.ToArray().Where(x => x.Value != excludedSession))
                session.Value.Close();
        }

        public bool IsSessionOpened(Guid sessionID)
        {
            // True only for internal sessions between Opened and Closed; a session that was
            // created but never opened gives false.
            return sessions.Any(s => s.Key == sessionID);
        }

        /// <summary>
        /// Returns null when no class is registered for the settings' session type or none could be
        /// built. The new session is not yet opened or tracked; OpenSession and the Opened state
        /// change handle that.
        /// </summary>
        public Session CreateSession(SessionSettings settings)
        {
            SetupSessionSettings(settings);           
            var session = CreateSessionCore(settings);
            if (session == null)
                return null;
            // Subscribing here is what lets later state changes reach the tracking and events
            // below.
            session.OnStateChanged += Session_OnStateChanged;
            return session;
        }

        private void Session_OnStateChanged(Session session, SessionState state)
        {
            // States other than these four are ignored.
            switch (state)
            {
                case SessionState.Opening:
                    HandleSessionOpening(session);
                    break;
                case SessionState.Opened:
                    HandleSessionOpened(session);
                    break;
                case SessionState.Closing:
                    HandleSessionClosing(session);
                    break;
                case SessionState.Closed:
                    HandleSessionClosed(session);
                    // Detaching after the Closed handling means no later state change of this
                    // session reaches the manager.
                    session.OnStateChanged -= Session_OnStateChanged;
                    break;
            }
        }

        private void HandleSessionOpening(Session session)
        {
            // Subscribers are told before the resize and file-transfer handlers are attached.
            OnSessionOpening?.Invoke(session);
            if (session is IRenderedSession renderedSession)
            {
                if (session is IDisplaySession displaySession)
                {
                    displaySession.OnDisplayChanged += (s,d) => {
                        // Resizes only on a real change: a renderer at 800x600 ignores an 800x600
                        // display and is resized for 1024x768.
                        if (renderedSession.Renderer.Width != d.Width || renderedSession.Renderer.Height != d.Height)
                            renderedSession.Renderer.Resize(d.Width, d.Height);
                    };
                }
            }

            if (session is IFileTransferSession fileTransferSession)
            {
                fileTransferSession.OnNewFileTransfer += (fileTransfer) => {                   
                    // Each transfer the session announces is handed to the FileTransferManager.
                    fileTransferManager.AddFileTransfer(fileTransfer);
                };
            }
        }

        private void HandleSessionOpened(Session session)
        {
            // The session is registered before OnSessionOpened fires so handlers can already find
            // it; the ContainsKey guard keeps a repeated Opened from throwing on a duplicate key.
            if (session is InternalSession internalSession && !sessions.ContainsKey(session.ID))
                sessions.Add(session.ID, internalSession);
            OnSessionOpened?.Invoke(session);
        }

        private void HandleSessionClosing(Session session)
        {
            OnSessionClosing?.Invoke(session);
        }

        private void HandleSessionClosed(Session session)
        {
            if (session is InternalSession)
                sessions.Remove(session.ID);
            OnSessionClosed?.Invoke(session);
        }

        public InternalSession GetSession(Guid sessionID)
        {
            if (!sessions.TryGetValue(sessionID, out var internalSession))
                return null;
            return internalSession;            
        }

        public void OpenSession(Session session)
        {
            // The main window is requested without waiting for it to show.
            if (session is InternalSession)
                uiManager.ShowMainWindowAsync();

            // Credential prompts run on the main thread, and .Result blocks the caller until they
            // finish. A false answer, which means the credentials dialog returned null, leaves the
            // session unopened and not closed.
            if (!threadManager.InvokeOnMainThread(() => CheckSessionCredentialsSettings(session)).Result)
                return;

            var result = session.Open();
            // A canceled session is neither reported nor closed here. Otherwise Details becomes
            // the message body and Message its title, and nothing is shown when Details is blank.
            if (!session.IsCanceled && !result.Succeeded)
            {
                if (!string.IsNullOrWhiteSpace(result.Details))
                    uiManager.ShowMessageAsync(result.Details, result.Message);
                session.Close();
            }
        }

        public Type GetSessionType(SessionType sessionType)
        {            
            if (!sessionTypes.TryGetValue(sessionType, out var types))
                return null;

            // The filter works on a copy so overrides can remove or reorder entries without
            // touching the registry; the first remaining type wins, and null means none is left.
            types = types.ToList();
            FilterSessionTypes(sessionType, types);
            return types.FirstOrDefault();
        }

        /// <summary>
        /// Does nothing by default, so registration order decides which type is used.
        /// </summary>
        protected virtual void FilterSessionTypes(SessionType sessionType, List<Type> types)
        {
           
        }

        #endregion

        private Session CreateSessionCore(SessionSettings settings)
        {
            var type = GetSessionType(settings.SessionType);
            if (type == null)
                return null;
            // The settings object is passed to the type's construction. A failure, or a result
            // that isn't a Session, is logged, while a missing registration above returns null
            // without logging.
            if (!TypeHelper.TryCreateInstance(type, out var instance, settings) || (!(instance is Session session)))
            {
                logManager.LogError($"Could not create session of type {settings.SessionType}");
                return null;
            }
            return session;
        }

        private void SetupSessionSettings(SessionSettings settings)
        {
            // Splits at the first colon and applies the split only when the rest parses as an int:
            // "server:2222" becomes Hostname "server" and Port 2222, while "server:abc" and
            // "a:b:c" are left unchanged.
            if (settings is IBaseSettings baseSettings && baseSettings.Hostname != null && baseSettings.Hostname.Contains(':'))
            {
                var index = baseSettings.Hostname.IndexOf(':');
                var hostname = baseSettings.Hostname.Substring(0, index);
                var port = baseSettings.Hostname.Substring(index + 1);
                if (int.TryParse(port, out var parsedPort))
                {
                    baseSettings.Hostname = hostname;
                    baseSettings.Port = parsedPort;
                }
            }
        }

        /// <summary>
        /// Returns false only when the general credentials dialog returns null; settings that
        /// aren't IBaseSettings pass without any prompt.
        /// </summary>
        private async System.Threading.Tasks.Task<bool> CheckSessionCredentialsSettings(Session session)
        {
            var sessionSettings = session.SessionSettings;
            if (sessionSettings is IBaseSettings baseSettings)
            {
                // Telnet sessions open without any credential prompt.
                if (session.SessionSettings.SessionType == SessionType.Telnet)
                    return true;

                if (session.SessionSettings is WaykSettings waykSettings)
                {
                    // Anonymous auth skips every later prompt. Credential auth asks for a password
                    // only when none is stored, then continues with the checks below.
                    switch (waykSettings.PreferredAuthType)
                    {
                        case WaykAuthType.Anonym:
                            return true; // Do not ask for password
                        case WaykAuthType.Credential:
                            waykSettings.Password ??= await uiManager.GetCustomPasswordAsync(UIResources.lblWaykPassword);
                            break;
                    }
                }

                // A configured private key ends the checks here, after an optional passphrase
                // prompt, so the gateway and password prompts are skipped.
                if (session.SessionSettings is IPrivateKeySettings keySettings && keySettings.PrivateKeyType != PrivateKeyType.None)
                {
                    if (keySettings.PromtForPrivateKeyPassphrase)
                        keySettings.PrivateKeyPassphrase = await uiManager.GetCustomPasswordAsync(UIResources.FrmPrivateKeyPassphrase_WizardTitle);
                    return true;
                }

                if (session.SessionSettings is IOverSshSettings sshSettings && sshSettings.UseOverSsh)
                {
                    // The gateway uses either a password or a private key passphrase, depending on
                    // its key type.
                    if (sshSettings.PrivateKeyTypeOverSsh == PrivateKeyType.None)
                    {
                        // Prompts when prompting is enabled or when no gateway password is
                        // stored, and the answer replaces any stored password.
                        if (sshSettings.PromptForPasswordOverSsh || !(sshSettings.PasswordOverSsh?.Length > 0))
                            sshSettings.PasswordOverSsh = await uiManager.GetCustomPasswordAsync(UIResources.FrmSSHGatewayPassword_WizardTitle);
                    }
                    else
                    {
                        // The gateway passphrase is asked for only when that prompt is enabled;
                        // otherwise the stored one is kept.
                        if (sshSettings.PromptForPassPhraseOverSsh)
                            sshSettings.PrivateKeyPassphraseOverSsh = await uiManager.GetCustomPasswordAsync(UIResources.gbSshPassphrase);
                    }
                }

                // The dialog is prefilled with the stored username, domain and password, and
                // offers a domain field only when the settings support one; its answer overwrites
                // all three.
                if (baseSettings.PromptForPassword || baseSettings.Password == null || baseSettings.Password.Length == 0)
                {
                    var domainSettings = session.SessionSettings as IDomainSettings;
                    var credentials = await uiManager.GetSessionCredentialsAsync(
                        new SessionCredentials(baseSettings.Username, domainSettings?.Domain, baseSettings.Password), domainSettings != null);
                    if (credentials == null)
                        return false;
                    baseSettings.Username = credentials.Username;
                    baseSettings.Password = credentials.Password;
                    if (domainSettings != null)
                        domainSettings.Domain = credentials.Domain;
                }
            }
            return true;
        }
    }
}
