/*
 * A small HTTP server on this machine answers two paths with fixed JSON. The test reads both
 * through RestClient.GetInfoDataRequestAsync<SessionSettings> and checks that each comes back as
 * the concrete settings class its session type names, with its fields, password and port forwards
 * filled. AnswerServer finds a free loopback port, listens on it with HttpListener and serves
 * requests on a background task until it is disposed. A path that is not in the dictionary gets a
 * 404 with "{}".
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Daldevel.Launcher.Api;
using Daldevel.Launcher.Sources.Common;
using Xunit;

namespace Daldevel.Tests.Api
{
    public class SessionSettingsJsonTests
    {
        // The server names the kind by one of its names in one answer and by its number, with
        // camelCase members, in the other.
        private static readonly Dictionary<string, string> Answers = new Dictionary<string, string>
        {
            ["/api/launcher/rdp"] = "{\"Result\":1,\"Data\":{\"SessionType\":\"RDP\",\"Name\":\"srv01\",\"Hostname\":\"srv01.test\","
                + "\"Port\":3390,\"Username\":\"bob\",\"Domain\":\"LAB\",\"Password\":\"rdp-secret\",\"PerformanceFlags\":1}}",
            ["/api/launcher/ssh"] = "{\"Result\":1,\"Data\":{\"sessionType\":7,\"hostname\":\"gw.test\",\"password\":\"ssh-secret\","
                + "\"portForwards\":[{\"source\":\"localhost\",\"sourcePort\":8080,\"destination\":\"db.test\",\"destinationPort\":5432,\"mode\":2}]}}",
        };

        [Fact]
        public async Task AServerAnswerComesBackAsTheSettingsClassItsSessionTypeNames()
        {
            using (var server = new AnswerServer(Answers))
            {
                // The dictionary keys are "/api/launcher/rdp" and "/api/launcher/ssh". The test
                // therefore relies on the client joining this base and the relative path into
                // exactly those paths; any other path gets the 404 answer.
                var client = new RestClient(server.BaseAddress + "api/");

                // Assert.IsType returns its argument cast to the type, so rdp is typed
                // RdpSettings. The test fails if the data is read as any other SessionSettings
                // class.
                var rdp = Assert.IsType<RdpSettings>((await client.GetInfoDataRequestAsync<SessionSettings>("launcher/rdp")).Data);
                var ssh = Assert.IsType<SshSettings>((await client.GetInfoDataRequestAsync<SessionSettings>("launcher/ssh")).Data);

                // The answer says "RDP", yet the expected kind is SessionType.FreeRdp, so reading
                // maps that name onto this member.
                Assert.Equal(SessionType.FreeRdp, rdp.SessionType);
                Assert.Equal(("srv01", "srv01.test", 3390, "bob", "LAB"), (rdp.DisplayName, rdp.Hostname, rdp.Port, rdp.Username, rdp.Domain));
                Assert.Equal("rdp-secret", SecureStringHelper.ToString(rdp.Password));
                // The number 1 from the JSON is expected to read as the DisableWallpaper flag.
                Assert.Equal(RdpPerformanceFlags.DisableWallpaper, rdp.PerformanceFlags);

                Assert.Equal(SessionType.SSH, ssh.SessionType);
                Assert.Equal("gw.test", ssh.Hostname);
                Assert.Equal("ssh-secret", SecureStringHelper.ToString(ssh.Password));
                var forward = Assert.Single(ssh.PortForwards);
                // The mode 2 in the camelCase answer is expected to read as
                // PortForwardMode.Dynamic.
                Assert.Equal(("localhost", 8080, "db.test", 5432, PortForwardMode.Dynamic), (forward.Source, forward.SourcePort, forward.Destination, forward.DestinationPort, forward.Mode));
            }
        }

        /// <summary>
        /// Answers each path with its fixed JSON on a free port of this machine.
        /// </summary>
        private sealed class AnswerServer : IDisposable
        {
            private readonly HttpListener listener = new HttpListener();

            public AnswerServer(Dictionary<string, string> answers)
            {
                // Port 0 lets the system pick a free port. Stopping the probe releases that port
                // so HttpListener can take it.
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                var port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();

                // HttpListener prefixes must end in "/", and BaseAddress keeps that slash for the
                // client's base address too.
                BaseAddress = $"http://127.0.0.1:{port}/";
                listener.Prefixes.Add(BaseAddress);
                listener.Start();
                // GetContext blocks, so the serving loop runs on a pool thread and the constructor
                // returns at once.
                Task.Run(() => Serve(answers));
            }

            public string BaseAddress { get; }

            private void Serve(Dictionary<string, string> answers)
            {
                while (listener.IsListening)
                {
                    HttpListenerContext context;
                    try
                    {
                        // This waits for the next request. Once Dispose closes the listener, it
                        // throws one of the two exceptions below, and Serve returns.
                        context = listener.GetContext();
                    }
                    catch (HttpListenerException)
                    {
                        return;
                    }
                    catch (ObjectDisposedException)
                    {
                        return;
                    }

                    // AbsolutePath leaves out any query string, so the lookup depends on the path
                    // alone.
                    var found = answers.TryGetValue(context.Request.Url.AbsolutePath, out var answer);
                    var body = Encoding.UTF8.GetBytes(found ? answer : "{}");
                    context.Response.StatusCode = found ? 200 : 404;
                    context.Response.ContentType = "application/json";
                    context.Response.OutputStream.Write(body, 0, body.Length);
                    // Closing the response sends it to the client.
                    context.Response.Close();
                }
            }

            public void Dispose()
            {
                listener.Close();
            }
        }
    }
}
