using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Security;
using System.Threading;
using System.Threading.Tasks;
using Daldevel.Launcher;
using Daldevel.Launcher.Api;
using Daldevel.Launcher.Managers;
using Daldevel.Launcher.Misc;
using Daldevel.Launcher.Sources;
using Daldevel.Launcher.Sources.Authentication;
using Daldevel.Launcher.Sources.Hub;
using Daldevel.Launcher.TwoFactor.Duo;
using Daldevel.Tests.Core;
using HubStandIn;
using Xunit;

namespace Daldevel.Tests.Hub
{
    /// <summary>
    /// The Hub source as the program makes it, signing in through the web-source manager against
    /// the Hub stand-in (its hub-data.json), then opening vault entries.
    /// </summary>
    [Collection(LauncherCollection.Name)]
    public class HubWebSourceTests : IDisposable
    {
        /// <summary>
        /// The vault that holds every entry opened below.
        /// </summary>
        private static readonly Guid LabVault = new Guid("6d7a2190-d2f4-45c9-833d-664336d7dd20");

        /// <summary>
        /// Start returns the server, so it is already running when the test begins.
        /// </summary>
        private readonly HubServer server = new HubServer(HubData.Load(HubServer.DefaultDataFile)) { Log = TextWriter.Null }.Start();
        private readonly TestLauncher launcher = new TestLauncher();
        /// <summary>
        /// Shared by every sign-in in one test, so a credential stored earlier stays visible.
        /// </summary>
        private readonly MemoryCredentialManager credentials = new MemoryCredentialManager();
        /// <summary>
        /// Both are set by SignInAsync, so a test must sign in before it uses them.
        /// </summary>
        private WebSourceManager webSourceManager;
        private HubUIManager ui;

        public void Dispose()
        {
            server.Dispose();
            launcher.Dispose();
        }

        [Fact]
        public async Task DeviceSignInFillsTheLoginInfo()
        {
            var source = await SignInAsync("alice@lab.test");

            Assert.Equal(WebSourceState.LoggedIn, source.State);
            Assert.Same(source, webSourceManager.CurrentWebSource);
            Assert.Equal(server.BaseAddress, source.LoginInfo.Url);
            Assert.Equal("alice@lab.test", source.LoginInfo.Username);
            Assert.Equal(LoginMethod.DaldevelLogin, source.LoginInfo.LoginMethod);
            // The device credential is kept under this fixed key; it names the user but carries no
            // private key.
            Assert.True(credentials.Passwords.TryGetValue("lucidCredential", out var stored));
            Assert.Contains("alice@lab.test", stored);
            Assert.DoesNotContain("PrivateKey", stored);
        }

        [Fact]
        public async Task ADisabledUserIsToldWhyAndIsNotSignedIn()
        {
            var source = await SignInAsync("bob@lab.test");

            Assert.Equal(WebSourceState.LoginFailed, source.State);
            Assert.Null(source.LoginInfo);
            Assert.Null(webSourceManager.CurrentWebSource);
            // The message and the title, joined the way HubUIManager records them.
            Assert.Equal(new[] { MsgResources.UserIsDisabledPleaseContactYourAdministratorToEnableYourAccount + " / " + MsgResources.LoginFailed }, ui.Messages.ToArray());
        }

        [Fact]
        public async Task SshAndRdpEntriesGiveTheirSettingsWithTheDecryptedSecrets()
        {
            var source = await SignInAsync("alice@lab.test");

            var ssh = Assert.IsType<SshSettings>(await OpenAsync(source, "6912fbb9-9cb0-4eb0-b79d-839fd79769a5"));
            Assert.Equal("Gateway shell", ssh.Name);
            // The entry's own port is kept rather than the SSH default.
            Assert.Equal(("gw.lab.test", 2222, "ops"), (ssh.Hostname, ssh.Port, ssh.Username));
            Assert.Equal("Shell-pw-1", SecureStringHelper.ToString(ssh.Password));
            Assert.Equal("key phrase 1", SecureStringHelper.ToString(ssh.PrivateKeyPassphrase));

            var rdp = Assert.IsType<RdpSettings>(await OpenAsync(source, "7dba8bbe-95cf-4697-a026-e22b163ceecb"));
            Assert.Equal(("build01.lab.test", 3389, "builder", "LAB"), (rdp.Hostname, rdp.Port, rdp.Username, rdp.Domain));
            Assert.Equal("Build-pw-1", SecureStringHelper.ToString(rdp.Password));
            Assert.Equal("Gateway-pw-1", SecureStringHelper.ToString(rdp.GatewayPassword));
            Assert.Equal((ScreenSizeMode.Custom, 1920, 1080), (rdp.ScreenSizeMode, rdp.Width, rdp.Height));
        }

        [Fact]
        public async Task ALinkedCredentialEntryGivesTheUserAndPassword()
        {
            var source = await SignInAsync("alice@lab.test");

            var rdp = Assert.IsType<RdpSettings>(await OpenAsync(source, "c29fdc11-f89f-4702-afe6-9f85fea15daf"));
            // The host name keeps its ":3390" suffix, and Port is 3390 as well.
            Assert.Equal(("files.lab.test:3390", 3390, "administrator", "LAB"), (rdp.Hostname, rdp.Port, rdp.Username, rdp.Domain));
            Assert.Equal("Admin-pw-1", SecureStringHelper.ToString(rdp.Password));
        }

        [Fact]
        public async Task AnExpiredAccessTokenIsRefreshedAndTheEntryStillOpens()
        {
            var source = await SignInAsync("alice@lab.test");
            // Two hours later the access token has expired, so opening the entry needs a refresh.
            server.Clock = () => DateTime.UtcNow.AddHours(2);

            var ssh = Assert.IsType<SshSettings>(await OpenAsync(source, "6912fbb9-9cb0-4eb0-b79d-839fd79769a5"));
            Assert.Equal("Shell-pw-1", SecureStringHelper.ToString(ssh.Password));
        }

        private async Task<SessionSettings> OpenAsync(HubWebSource source, string entryId)
        {
            var result = await source.GetSettingsAsync(new Guid(entryId), LabVault);
            // On failure the assertion shows the source's message and details.
            Assert.True(result.Succeeded, result.Message + " " + result.Details);
            return result.Data;
        }

        private async Task<HubWebSource> SignInAsync(string user)
        {
            var services = launcher.Services;
            var settings = new MemorySettingsManager();
            // Points the Hub authority at this server; the log database goes in the launcher's
            // folder, which is disposed with it.
            settings.Settings.HubAuthority = server.BaseAddress;
            settings.Settings.LogFilePath = Path.Combine(launcher.Directory, "logs.db");
            services.Register<ApplicationSettingsManager>(settings);
            // A new UI manager for each sign-in, answering as the given user.
            ui = new HubUIManager(new DeviceLoginHandler(server.BaseAddress, user));
            services.Register<UIManager>(ui);
            var logManager = services.Register(new LogManager());
            services.Register<CredentialManager>(credentials);
            // Built directly rather than taken from the container; only the web-source manager
            // depends on it.
            var sessionManager = new SessionManager(new FileTransferManager(), ui, logManager, new InlineThreadManager());
            webSourceManager = services.Register(new WebSourceManager(ui, sessionManager, logManager, settings));

            // Made through the launcher, the way the program makes its sources.
            var source = launcher.CreateInstance<HubWebSource>();
            await webSourceManager.TryLoginAsync(false, source);
            return source;
        }

        /// <summary>
        /// Signs in as the given user. The device login runs as DaldevelLoginAuthenticationHandler
        /// does it, apart from the browser and the loading window: the user's approval in the
        /// browser is a request to the stand-in's verification page.
        /// </summary>
        private class DeviceLoginHandler : IWebSourceAuthProcessHandler
        {
            private readonly string url;
            private readonly string user;

            public DeviceLoginHandler(string url, string user)
            {
                this.url = url;
                this.user = user;
            }

            public CancellationToken CancellationToken => CancellationToken.None;

            public Task BeginAsync(WebSource webSource) => Task.CompletedTask;
            public Task EndAsync(WebSource webSource) => Task.CompletedTask;
            public Task<string> GetUrlAsync() => Task.FromResult(url);
            public Task ShowErrorAsync(string message) => throw new InvalidOperationException(message);

            public DaldevelLoginCredentials GetDaldevelLoginCredentials(DaldevelLoginAuthenticationParameters parameters)
            {
                // The interface method is synchronous, so each asynchronous step is waited on with
                // Result.
                var httpClient = new HttpClient();
                var device = DaldevelLoginAuthenticationHandler.RequestDeviceCode(httpClient, parameters);
                // The approval is posted before polling starts, so the first poll can already
                // return the token.
                var approval = httpClient.PostAsync(device.VerificationURI, new FormUrlEncodedContent(new Dictionary<string, string>
                {
                    { "user_code", DaldevelLoginAuthenticationHandler.UserCode },
                    { "username", user }
                })).Result;
                // A status other than OK means the server refused the user code or the user, and
                // the sign-in stops here.
                Assert.Equal(HttpStatusCode.OK, approval.StatusCode);
                return DaldevelLoginAuthenticationHandler.PollTokenAsync(httpClient, parameters, device).Result;
            }

            public Task<LoginMethod> GetLoginMethodAsync(LoginMethod[] availableLoginMethods) => throw new NotSupportedException();
            public Task<BasicCredentials> GetBasicCredentialsAsync() => throw new NotSupportedException();
            public Task<AzureADCredentials> GetAzureADCredentialsAsync(AzureADAuthenticationParameters parameters) => throw new NotSupportedException();
            public Task<string> GetGoogleAuthenticatorCodeAsync() => throw new NotSupportedException();
            public Task<string> GetYubikeyCodeAsync() => throw new NotSupportedException();
            public Task<string> GetSmsCodeAsync() => throw new NotSupportedException();
            public Task<string> GetEmailCodeAsync() => throw new NotSupportedException();
            public Task<SecureString> GetMasterKeyAsync() => throw new NotSupportedException();
            public Task<DuoTwoFactorDeviceChoice> GetDuoDeviceAsync(DuoTwoFactorDevice[] devices) => throw new NotSupportedException();
            public Task<string> GetDuoSmsCodeAsync() => throw new NotSupportedException();
        }

        private class HubUIManager : UIManager
        {
            private readonly IWebSourceAuthProcessHandler handler;

            public HubUIManager(IWebSourceAuthProcessHandler handler)
            {
                this.handler = handler;
            }

            public List<string> Messages { get; } = new List<string>();

            public override Task ShowMessageAsync(string message, string title)
            {
                Messages.Add(message + " / " + title);
                return Task.CompletedTask;
            }

            public override Task<IWebSourceAuthProcessHandler> CreateAuthProcessHandlerAsync(bool automatic) => Task.FromResult(handler);
            /// <summary>
            /// Rethrows, so any error window fails the test with the original exception.
            /// </summary>
            public override Task ShowErrorWindowAsync(Exception ex) => throw ex;
            public override Task<SecureString> GetPasswordAsync() => throw new NotSupportedException();
            public override Task<SecureString> GetCustomPasswordAsync(string passwordType) => throw new NotSupportedException();
            public override Task<WaykPfpResult> GetWaykPromptForPermissionAsync() => throw new NotSupportedException();
            public override Task<SessionCredentials> GetSessionCredentialsAsync(SessionCredentials actualCredentials, bool domainIsSupported) => throw new NotSupportedException();
            public override Task ShowMainWindowAsync() => throw new NotSupportedException();
            public override Task ShowSendErrorReportWindowAsync(Exception ex) => throw new NotSupportedException();
            public override Task<bool> ShowInitialConnectionWindowAsync() => throw new NotSupportedException();
            public override Task<string> GetFilename() => throw new NotSupportedException();
            public override Task ShowUpdateManagerWindow(Version currentVersion, Version newVersion, string downloadUrl) => throw new NotSupportedException();
        }
    }
}
