/*
 * Drives DVLS sign-in, search and session opening against DvlsServer, which is hosted in the test
 * process over a fixed data file. xUnit creates a new instance per test, so each test gets a
 * started server, a temporary launcher folder and its own services. Those services are in-memory
 * settings, in-memory credentials and an inline thread manager. A scripted auth handler supplies
 * the URL and credentials, and a UI manager records errors and messages. A session manager opens
 * SSH entries only as RecordingSession. Server logs and deferred closings arrive asynchronously,
 * so tests poll them with WaitFor.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security;
using System.Threading;
using System.Threading.Tasks;
using Daldevel.Launcher;
using Daldevel.Launcher.Api;
using Daldevel.Launcher.Managers;
using Daldevel.Launcher.Misc;
using Daldevel.Launcher.Sessions;
using Daldevel.Launcher.Sources;
using Daldevel.Launcher.Sources.Authentication;
using Daldevel.Launcher.Sources.Common;
using Daldevel.Launcher.Sources.Dps;
using Daldevel.Launcher.TwoFactor.Duo;
using Daldevel.Tests.Core;
using DvlsStandIn;
using Xunit;

namespace Daldevel.Tests.Dvls
{
    /// <summary>
    /// Signs in to the DVLS stand-in, run in this process, through the web source manager as the
    /// launcher joins it; the user's answers come from a scripted handler.
    /// </summary>
    [Collection(LauncherCollection.Name)]
    public class DvlsWebSourceTests : IDisposable
    {
        /// <summary>
        /// Id of the "Gateway shell" entry in the server's data file; the search and quick-launch
        /// tests expect its host to be gw.lab.test.
        /// </summary>
        private static readonly Guid GatewayShell = Guid.Parse("b58ccca4-2e8c-4a6c-8477-1111a79e90e6");

        /// <summary>
        /// Writing the server log to TextWriter.Null keeps its output out of the test run.
        /// </summary>
        private readonly DvlsServer server = new DvlsServer(DvlsData.Load(DvlsServer.DefaultDataFile)) { Log = TextWriter.Null };
        private readonly TestLauncher launcher = new TestLauncher();
        private readonly MemorySettingsManager settingsManager = new MemorySettingsManager();
        private readonly ScriptedUIManager ui = new ScriptedUIManager();
        private readonly MemoryCredentialManager credentialManager = new MemoryCredentialManager();
        private readonly SessionManager sessionManager;
        private readonly WebSourceManager webSourceManager;

        public DvlsWebSourceTests()
        {
            // The server must be started before BaseAddress is read. The trailing slash is trimmed
            // because this URL is later compared with LoginInfo.Url and the WebSourceUrl setting,
            // and it is the credential key.
            server.Start();
            ui.Handler.Url = server.BaseAddress.TrimEnd('/');

            // Everything CreateInstance needs below is registered first, so FileTransferManager
            // and WebSourceManager are built over these test instances.
            var services = launcher.Services;
            services.Register<ApplicationSettingsManager>(settingsManager);
            services.Register(new LocalizationManager(settingsManager));
            services.Register(new LogManager());
            services.Register<UIManager>(ui);
            services.Register<ThreadManager>(new InlineThreadManager());
            services.Register<DeviceManager>(new WindowsDeviceManager());
            services.Register<CredentialManager>(credentialManager);
            services.Register(services.CreateInstance<FileTransferManager>());
            // The session manager is built by hand, because its subclass needs the file transfer,
            // UI, log and thread managers from the container.
            sessionManager = services.Register<SessionManager>(new TestSessionManager(services.Get<FileTransferManager>(), ui, services.Get<LogManager>(), services.Get<ThreadManager>()));
            webSourceManager = services.Register(services.CreateInstance<WebSourceManager>());
        }

        public void Dispose()
        {
            // The server is disposed before the launcher deletes its temporary folder.
            server.Dispose();
            launcher.Dispose();
        }

        [Fact]
        public async Task SigningInFillsTheLoginInfoAndKeepsThePassword()
        {
            var webSource = await SignInAsync("alice", "alice-pw");

            Assert.NotNull(webSource);
            Assert.Same(webSource, webSourceManager.CurrentWebSource);
            Assert.Equal(WebSourceState.LoggedIn, webSource.State);
            Assert.Equal((ui.Handler.Url, "alice", LoginMethod.Membership), (webSource.LoginInfo.Url, webSource.LoginInfo.Username, webSource.LoginInfo.LoginMethod));
            // The password is kept in the credential store under the source URL.
            Assert.Equal("alice-pw", credentialManager.Passwords[ui.Handler.Url]);
            Assert.Equal((nameof(DvlsWebSource), ui.Handler.Url), (settingsManager.Settings.WebSourceTypeName, settingsManager.Settings.WebSourceUrl));
        }

        [Fact]
        public async Task AWrongPasswordShowsTheServersError()
        {
            // A rejected password makes TryLoginAsync return null; the server's error reaches the
            // user as exactly one WebClientException, with a message and details, and no password
            // or current source is kept.
            Assert.Null(await SignInAsync("alice", "not-alice-pw"));

            var error = Assert.IsType<WebClientException>(Assert.Single(ui.Errors));
            Assert.Equal(("Invalid user name or password", "Invalid user name or password."), (error.Message, error.Details));
            Assert.Null(webSourceManager.CurrentWebSource);
            Assert.Empty(credentialManager.Passwords);
        }

        [Fact]
        public async Task AnAuthenticatorCodeCompletesATwoFactorSignIn()
        {
            // The code is computed when the handler asks for it, from the current UTC time, so it
            // is valid at the moment the server checks it.
            ui.Handler.AuthenticatorCode = () => Totp.Compute("JBSWY3DPEHPK3PXP", DateTime.UtcNow);

            var webSource = await SignInAsync("bob", "bob-pw");

            Assert.Equal("bob", webSource?.LoginInfo.Username);
            // Exactly one code was requested, so the two-factor step ran once.
            Assert.Equal(1, ui.Handler.AuthenticatorCodesAsked);
        }

        [Fact]
        public async Task TheSearchReturnsTheMatchingEntries()
        {
            var webSource = await SignInAsync("alice", "alice-pw");

            var result = await webSource.MultiRepoSearch("gw");

            // Entries are sorted by name before comparing, so the assertion does not depend on the
            // order the server returns them in.
            Assert.Equal(new[] { ("Database tunnel", SessionType.SSH), ("Gateway shell", SessionType.SSH) }, result.Entries.Select(e => (e.Name, e.SessionType)).OrderBy(e => e.Name).ToArray());
            Assert.Contains(result.Entries, e => e.Id == GatewayShell && e.Hostname == "gw.lab.test");
        }

        [Fact]
        public async Task ASearchRefusedForAnEndedTokenSignsInAgainAndReturnsItsEntries()
        {
            var webSource = await SignInAsync("alice", "alice-pw");
            // Moving the server clock two hours ahead makes it treat the sign-in token as ended;
            // the handler still holds alice's credentials, so the source can sign in again during
            // the search.
            server.Clock = () => DateTime.UtcNow.AddHours(2);

            var result = await webSource.MultiRepoSearch("gw");

            Assert.Equal(new[] { "Database tunnel", "Gateway shell" }, result.Entries.Select(e => e.Name).OrderBy(n => n).ToArray());
        }

        [Fact]
        public async Task AQuickLaunchArgumentOpensTheEntryAndItsOpeningAndClosingAreLogged()
        {
            var webSource = await SignInAsync("alice", "alice-pw");

            // The quick-launch argument built by the source goes through the same path as a launch
            // argument given to the launcher.
            await launcher.OpenSessionAsync(new[] { webSource.CreateQuickLaunchArgument(GatewayShell) });

            var session = Assert.IsType<RecordingSession>(Assert.Single(sessionManager.Sessions));
            var settings = Assert.IsType<SshSettings>(session.SessionSettings);
            // The SSH settings carry the entry's host, port, user name and password, read here as
            // plain text.
            Assert.Equal(("gw.lab.test", 22, "admin", "ssh-gw-pw"), (settings.Hostname, settings.Port, settings.Username, SecureStringHelper.ToString(settings.Password)));
            // The opening log reaches the server asynchronously, so it is polled for.
            var log = WaitFor(() => server.Logs.SingleOrDefault());
            Assert.Equal((GatewayShell, "alice", "Windows"), (log.EntryId, log.UserName, log.Platform));

            // Closing sends the active time to the server while still signed in, so nothing is
            // left in the deferred list.
            session.Close();

            Assert.NotNull(WaitFor(() => server.Logs.Single().ActiveSeconds));
            Assert.Empty(settingsManager.Settings.DeferredSessionClosedLog);
        }

        [Fact]
        public async Task AClosingAfterTheSignOutIsKeptAndSentAtTheNextSignIn()
        {
            var webSource = await SignInAsync("alice", "alice-pw");
            await launcher.OpenSessionAsync(new[] { webSource.CreateQuickLaunchArgument(GatewayShell) });
            var log = WaitFor(() => server.Logs.SingleOrDefault());

            // Signing out before closing leaves the closing log with no source to send it to.
            await webSourceManager.LogoutAsync();
            sessionManager.Sessions.Single().Close();

            // The unsent closing is kept in settings with the log id, user name and source URL it
            // belongs to, and the server's log stays open.
            var deferred = WaitFor(() => settingsManager.Settings.DeferredSessionClosedLog.SingleOrDefault());
            Assert.Equal((log.LogId, "alice", ui.Handler.Url), (deferred.LogID, deferred.WebSourceUsername, deferred.WebSourceUrl));
            Assert.Null(server.Logs.Single().Closed);

            // Signing in again as the same user on the same URL sends the kept closing, which the
            // test then waits for on the server.
            await SignInAsync("alice", "alice-pw");

            Assert.NotNull(WaitFor(() => server.Logs.Single().Closed));
            Assert.Empty(settingsManager.Settings.DeferredSessionClosedLog);
        }

        [Fact]
        public async Task AnEntryTheCurrentSourceCannotServeOpensNothingAndTellsWhy()
        {
            // Three failing cases in a row: a DVLS link before any sign-in, a hub link while
            // signed in to DVLS, and an unknown id. Each must give one message titled
            // ErrorOpeningSession, in this order, with no session opened and nothing logged.
            await launcher.OpenSessionAsync(new[] { $"launcher://open/dvls?id={GatewayShell}" });
            await SignInAsync("alice", "alice-pw");
            await launcher.OpenSessionAsync(new[] { $"launcher://open/hub?id={GatewayShell}" });
            var unknown = Guid.NewGuid();
            await launcher.OpenSessionAsync(new[] { $"launcher://open/dvls?id={unknown}" });

            Assert.All(ui.Messages, m => Assert.Equal(MsgResources.ErrorOpeningSession, m.Title));
            Assert.Equal(new[] { MsgResources.NotConnectedToDVLS, MsgResources.NotConnectedToHub, $"No entry has the id {unknown}." }, ui.Messages.Select(m => m.Message).ToArray());
            Assert.Empty(sessionManager.Sessions);
            Assert.Empty(server.Logs);
        }

        /// <summary>
        /// The scripted credentials are set before each login, because the handler reads them only
        /// when it is asked.
        /// </summary>
        private async Task<DvlsWebSource> SignInAsync(string userName, string password)
        {
            ui.Handler.UserName = userName;
            ui.Handler.Password = password;
            return await webSourceManager.TryLoginAsync<DvlsWebSource>(false);
        }

        /// <summary>
        /// Polls every 20 ms for up to 10 seconds until the value is not null; the final assertion
        /// turns a timeout into a test failure.
        /// </summary>
        private static T WaitFor<T>(Func<T> value)
        {
            var until = DateTime.UtcNow.AddSeconds(10);
            T result;
            while ((result = value()) == null && DateTime.UtcNow < until)
            {
                Thread.Sleep(20);
            }

            Assert.NotNull(result);
            return result;
        }

        /// <summary>
        /// Opens SSH entries with the recording session only, whatever else the launcher holds.
        /// </summary>
        private class TestSessionManager : SessionManager
        {
            public TestSessionManager(FileTransferManager fileTransferManager, UIManager uiManager, LogManager logManager, ThreadManager threadManager)
                : base(fileTransferManager, uiManager, logManager, threadManager)
            {
            }

            /// <summary>
            /// Removes every candidate type except RecordingSession, so an SSH entry opens as a
            /// recording and no real client starts.
            /// </summary>
            protected override void FilterSessionTypes(SessionType sessionType, List<Type> types)
            {
                types.RemoveAll(t => t != typeof(RecordingSession));
            }
        }

        [SessionType(SessionType.SSH)]
        private class RecordingSession : InternalSession
        {
            public RecordingSession(SessionSettings settings) : base(settings)
            {
                // Keeps the settings the entry was opened with, so tests can inspect them.
                SessionSettings = settings;
            }

            public override SessionSettings SessionSettings { get; }
        }


        /// <summary>
        /// Hands the scripted handler to every authentication and records errors and messages
        /// instead of showing them. The main window does nothing, and any other prompt throws
        /// NotSupportedException.
        /// </summary>
        private class ScriptedUIManager : UIManager
        {
            public ScriptedHandler Handler { get; } = new ScriptedHandler();
            public List<Exception> Errors { get; } = new List<Exception>();
            public List<(string Message, string Title)> Messages { get; } = new List<(string, string)>();

            public override Task<IWebSourceAuthProcessHandler> CreateAuthProcessHandlerAsync(bool automatic) => Task.FromResult<IWebSourceAuthProcessHandler>(Handler);

            public override Task ShowErrorWindowAsync(Exception ex)
            {
                Errors.Add(ex);
                return Task.CompletedTask;
            }

            public override Task ShowMessageAsync(string message, string title)
            {
                Messages.Add((message, title));
                return Task.CompletedTask;
            }

            public override Task ShowMainWindowAsync() => Task.CompletedTask;
            public override Task<SecureString> GetPasswordAsync() => throw new NotSupportedException();
            public override Task<SecureString> GetCustomPasswordAsync(string passwordType) => throw new NotSupportedException();
            public override Task<WaykPfpResult> GetWaykPromptForPermissionAsync() => throw new NotSupportedException();
            public override Task<SessionCredentials> GetSessionCredentialsAsync(SessionCredentials actualCredentials, bool domainIsSupported) => throw new NotSupportedException();
            public override Task ShowSendErrorReportWindowAsync(Exception ex) => throw new NotSupportedException();
            public override Task<bool> ShowInitialConnectionWindowAsync() => throw new NotSupportedException();
            public override Task<string> GetFilename() => throw new NotSupportedException();
            public override Task ShowUpdateManagerWindow(Version currentVersion, Version newVersion, string downloadUrl) => throw new NotSupportedException();
        }

        /// <summary>
        /// Answers as the user would in the authentication window; a question it has no answer
        /// for fails the login.
        /// </summary>
        private class ScriptedHandler : IWebSourceAuthProcessHandler
        {
            public string Url { get; set; }
            public string UserName { get; set; }
            public string Password { get; set; }
            public Func<string> AuthenticatorCode { get; set; }
            public int AuthenticatorCodesAsked { get; private set; }

            public CancellationToken CancellationToken => CancellationToken.None;

            public Task BeginAsync(WebSource webSource) => Task.CompletedTask;
            public Task EndAsync(WebSource webSource) => Task.CompletedTask;
            /// <summary>
            /// Raises the message as an InvalidOperationException instead of displaying it.
            /// </summary>
            public Task ShowErrorAsync(string message) => throw new InvalidOperationException(message);
            public Task<string> GetUrlAsync() => Task.FromResult(Url);
            /// <summary>
            /// New credentials are built on each call from the current UserName and Password, so a
            /// later sign-in uses whatever the test set last.
            /// </summary>
            public Task<BasicCredentials> GetBasicCredentialsAsync() => Task.FromResult(new BasicCredentials(UserName, Password.FromString()));

            public Task<string> GetGoogleAuthenticatorCodeAsync()
            {
                // Counts the requests, so a test can check how many times a code was asked for.
                AuthenticatorCodesAsked++;
                return Task.FromResult(AuthenticatorCode());
            }

            /// <summary>
            /// The remaining prompts have no scripted answer and throw, so a login that reaches one
            /// of them does not complete.
            /// </summary>
            public Task<LoginMethod> GetLoginMethodAsync(LoginMethod[] availableLoginMethods) => throw new NotSupportedException();
            public Task<AzureADCredentials> GetAzureADCredentialsAsync(AzureADAuthenticationParameters parameters) => throw new NotSupportedException();
            public Task<string> GetYubikeyCodeAsync() => throw new NotSupportedException();
            public Task<string> GetSmsCodeAsync() => throw new NotSupportedException();
            public Task<string> GetEmailCodeAsync() => throw new NotSupportedException();
            public Task<SecureString> GetMasterKeyAsync() => throw new NotSupportedException();
            public Task<DuoTwoFactorDeviceChoice> GetDuoDeviceAsync(DuoTwoFactorDevice[] devices) => throw new NotSupportedException();
            public Task<string> GetDuoSmsCodeAsync() => throw new NotSupportedException();
            public DaldevelLoginCredentials GetDaldevelLoginCredentials(DaldevelLoginAuthenticationParameters parameters) => throw new NotSupportedException();
        }
    }
}
