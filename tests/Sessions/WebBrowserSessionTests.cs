using System;
using System.Collections.Generic;
using System.Reflection;
using System.Security;
using System.Threading.Tasks;
using Daldevel.Launcher;
using Daldevel.Launcher.Api;
using Daldevel.Launcher.Managers;
using Daldevel.Launcher.Misc;
using Daldevel.Launcher.Sessions;
using Daldevel.Launcher.Sources.Authentication;
using Daldevel.Tests.Core;
using Xunit;

namespace Daldevel.Tests.Sessions
{
    /// <summary>
    /// The address a web site session opens with basic authentication. Under Mono the session
    /// cannot be opened: every IWebBrowserControl names a WPF type (its Control), which does not
    /// load there, so the address is built by calling the session's own step directly.
    /// </summary>
    [Collection(LauncherCollection.Name)]
    public class WebBrowserSessionTests
    {
        [Theory]
        [InlineData("http://intranet.local/app?q=1", "bob", null, "secret", false, "http://bob:secret@intranet.local/app?q=1")]
        [InlineData("http://intranet.local:8080/app", "bob smith", null, "p@ss", true, "http://bob+smith:p%40ss@intranet.local:8080/app")]
        [InlineData("https://intranet.local/", "bob", "CORP", "secret", false, "https://CORP%5cbob:secret@intranet.local/")]
        [InlineData("https://intranet.local/", "bob", null, "", false, "https://intranet.local/")]
        public void TheAddressCarriesTheCredentials(string url, string user, string domain, string password, bool urlEncode, string expected)
        {
            var (address, messages) = InsertBasicAuthentication(url, user, domain, password, urlEncode);

            Assert.Equal(expected, address);
            Assert.Empty(messages);
        }

        [Fact]
        public void AnInvalidAddressStaysAsItIsAndSaysSo()
        {
            var (address, messages) = InsertBasicAuthentication("http://intranet.local:port/", "bob", null, "secret", false);

            Assert.Equal("http://intranet.local:port/", address);
            Assert.Equal(new[] { UIResources.lblError + ": " + MsgResources.UnableToAddBasicAuthenticationToUrlTheUrlIsInvalid }, messages.ToArray());
        }

        private static (string, List<string>) InsertBasicAuthentication(string url, string user, string domain, string password, bool urlEncode)
        {
            using (var launcher = new TestLauncher())
            {
                var ui = new RecordingUIManager();
                launcher.Services.Register<UIManager>(ui);
                var insert = typeof(WebBrowserSession).GetMethod("InsertBasicAuthentication", BindingFlags.NonPublic | BindingFlags.Static);
                var address = (string)insert.Invoke(null, new object[] { url, user, domain, password.FromString(), urlEncode });
                return (address, ui.Messages);
            }
        }

        private class RecordingUIManager : UIManager
        {
            public List<string> Messages { get; } = new List<string>();

            public override Task ShowMessageAsync(string message, string title)
            {
                Messages.Add(title + ": " + message);
                return Task.CompletedTask;
            }

            public override Task ShowMainWindowAsync() => throw new NotSupportedException();
            public override Task<SecureString> GetPasswordAsync() => throw new NotSupportedException();
            public override Task<SecureString> GetCustomPasswordAsync(string passwordType) => throw new NotSupportedException();
            public override Task<WaykPfpResult> GetWaykPromptForPermissionAsync() => throw new NotSupportedException();
            public override Task<SessionCredentials> GetSessionCredentialsAsync(SessionCredentials actualCredentials, bool domainIsSupported) => throw new NotSupportedException();
            public override Task ShowErrorWindowAsync(Exception ex) => throw new NotSupportedException();
            public override Task ShowSendErrorReportWindowAsync(Exception ex) => throw new NotSupportedException();
            public override Task<bool> ShowInitialConnectionWindowAsync() => throw new NotSupportedException();
            public override Task<string> GetFilename() => throw new NotSupportedException();
            public override Task<IWebSourceAuthProcessHandler> CreateAuthProcessHandlerAsync(bool automatic) => throw new NotSupportedException();
            public override Task ShowUpdateManagerWindow(Version currentVersion, Version newVersion, string downloadUrl) => throw new NotSupportedException();
        }
    }
}
