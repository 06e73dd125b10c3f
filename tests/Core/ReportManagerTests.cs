/*
 * Checks that ReportManager sends an error report as a JSON POST to the ErrorReportUrl setting.
 * The test runs a local HttpListener on a free loopback port and starts the send without awaiting
 * it. It then reads the request body, closes the response so the send can finish, and checks the
 * HTTP method, the path and each JSON field.
 */
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using Daldevel.Launcher.Managers;
using Daldevel.Launcher.Sources.Dps.Models;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Daldevel.Tests.Core
{
    [Collection(LauncherCollection.Name)]
    public class ReportManagerTests
    {
        [Fact]
        public async Task TheReportIsPostedAsJsonToTheAddressInTheSettings()
        {
            using (var launcher = new TestLauncher())
            using (var server = new HttpListener())
            {
                // Binding a TcpListener to port 0 lets the OS pick a free port; the listener is
                // stopped again so that HttpListener can bind that same port.
                var listener = new TcpListener(IPAddress.Loopback, 0);
                listener.Start();
                var port = ((IPEndPoint)listener.LocalEndpoint).Port;
                listener.Stop();
                server.Prefixes.Add($"http://127.0.0.1:{port}/");
                server.Start();

                var settingsManager = launcher.Services.Register<ApplicationSettingsManager>(new MemorySettingsManager());
                settingsManager.Settings.ErrorReportUrl = $"http://127.0.0.1:{port}/api/error-report";
                settingsManager.Settings.ErrorEmail = "ann@example.com";
                settingsManager.Settings.ErrorCompany = "Acme";
                launcher.Services.Register<LogManager>(new LogManager());
                var reportManager = launcher.Services.CreateInstance<ReportManager>();

                // The task is kept and not awaited yet, because the send cannot complete until
                // this test accepts the request and closes the response below.
                var sending = reportManager.SendErrorLogWithAttachementAsync("It broke", new[] { new LauncherEmailAttachment { Name = "logs.db", Bytes = new byte[] { 1, 2, 3 } } });
                var context = await server.GetContextAsync();
                string body;
                using (var reader = new StreamReader(context.Request.InputStream))
                {
                    body = reader.ReadToEnd();
                }

                // Closing the response ends the exchange, so the pending send can return; the
                // assertion after it expects the send to report success.
                context.Response.Close();
                Assert.True(await sending);

                Assert.Equal("POST", context.Request.HttpMethod);
                Assert.Equal("/api/error-report", context.Request.Url.AbsolutePath);
                var report = JObject.Parse(body);
                Assert.Equal("ann@example.com", (string)report["email"]);
                Assert.Equal("Acme", (string)report["company"]);
                Assert.Equal("It broke", (string)report["message"]);
                Assert.Equal("logs.db", (string)report["attachments"][0]["name"]);
                // The three attachment bytes are expected in the JSON as a Base64 string, not as a
                // number array.
                Assert.Equal("AQID", (string)report["attachments"][0]["bytes"]);
            }
        }
    }
}
