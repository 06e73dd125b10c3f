using Daldevel.Launcher.Api;
using Daldevel.Launcher.DaldevelProtocols.Factory;
using Daldevel.Protocols;
using Xunit;

namespace Daldevel.Tests.Sessions
{
    /// <summary>
    /// The clients are only built here: nothing reaches the native library before Connect.
    /// </summary>
    public class FtpFactoryTests
    {
        private static T Create<T>(SessionSettings settings) where T : class
        {
            Assert.True(FtpFactory.TryCreateFtpControl(settings, out IDaldevelProtocolsClient client));
            return Assert.IsType<T>(client);
        }

        private static void AssertHost(IDaldevelProtocolsClient client, string host, int port, string user)
        {
            Assert.Equal(host, client.Host);
            Assert.Equal(port, client.Port);
            Assert.Equal(user, client.User);
        }

        private static string Text(SecretString secret)
        {
            return SecretStringUtils.ToString(secret);
        }

        [Fact]
        public void FtpGetsItsServerAndItsProxyAndAnSshTunnelTakesThePlaceOfTheProxy()
        {
            var settings = new FtpSettings
            {
                Hostname = "files.lab.test", Port = 2121, Username = "upload", Password = "ftp-pw".FromString(),
                UseProxy = true, ProxyUrl = "proxy.lab.test", ProxyUserName = "relay", ProxyPasswordItem = "proxy-pw".FromString(),
                ProxyType = FtpProxyType.Socks5, SecurityType = FtpSecurityType.Explicit,
            };

            var client = Create<FtpClient>(settings);
            AssertHost(client, "files.lab.test", 2121, "upload");
            Assert.Equal("ftp-pw", Text(client.Password));
            Assert.Equal(("proxy.lab.test", 0x438, "relay", "proxy-pw", ProxyType.PROXY_TYPE_SOCKS5), (client.ProxyHost, client.ProxyPort, client.ProxyUser, Text(client.ProxyPassword), client.ProxyType));
            Assert.Equal(FtpClient.SecurityType.Explicit, client.Security);

            settings.UseOverSsh = true;
            settings.HostOverSsh = "jump.lab.test";
            settings.PortOverSsh = 22;
            settings.UsernameOverSsh = "jumper";
            settings.PasswordOverSsh = "jump-pw".FromString();
            client = Create<FtpClient>(settings);
            Assert.Equal(("jump.lab.test", 22, "jumper", "jump-pw", ProxyType.PROXY_TYPE_SSH), (client.ProxyHost, client.ProxyPort, client.ProxyUser, Text(client.ProxyPassword), client.ProxyType));
        }

        [Fact]
        public void SftpGetsItsServerAndItsProxy()
        {
            var client = Create<SftpClient>(new SftpSettings
            {
                Hostname = "sftp.lab.test", Port = 2222, Username = "deploy", Password = "sftp-pw".FromString(),
                UseProxy = true, ProxyUrl = "proxy.lab.test", ProxyPort = 3128, ProxyUserName = "relay", ProxyPasswordItem = "proxy-pw".FromString(),
                ProxyType = FtpProxyType.Http,
            });

            AssertHost(client, "sftp.lab.test", 2222, "deploy");
            Assert.Equal("sftp-pw", Text(client.Password));
            Assert.Equal(("proxy.lab.test", 3128, "relay", "proxy-pw", ProxyType.PROXY_TYPE_HTTP), (client.ProxyHost, client.ProxyPort, client.ProxyUser, Text(client.ProxyPassword), client.ProxyType));
        }

        [Fact]
        public void ScpConnectsToTheEntrysHostnameAndItsProxy()
        {
            var client = Create<ScpClient>(new ScpSettings
            {
                Hostname = "scp.lab.test", Port = 22, Username = "ops", Password = "scp-pw".FromString(),
                UseProxy = true, ProxyUrl = "proxy.lab.test", ProxyPort = 8080, ProxyUserName = "relay", ProxyPasswordItem = "proxy-pw".FromString(),
                ProxyTunnelType = ProxyTunnelType.Http,
            });

            AssertHost(client, "scp.lab.test", 22, "ops");
            Assert.Equal("scp-pw", Text(client.Password));
            Assert.Equal(("proxy.lab.test", 8080, "relay", "proxy-pw", ProxyType.PROXY_TYPE_HTTP), (client.ProxyHost, client.ProxyPort, client.ProxyUser, Text(client.ProxyPassword), client.ProxyType));
        }

        [Fact]
        public void WebDavGetsItsServerAndItsProxyWithTheDefaultPortOfTheProxyType()
        {
            var client = Create<WebDavClient>(new WebDavSettings
            {
                Hostname = "dav.lab.test", Port = 443, Username = "writer", Password = "dav-pw".FromString(), UseWebDavSSL = true,
                UseProxy = true, ProxyUrl = "proxy.lab.test", ProxyUserName = "relay", ProxyPasswordItem = "proxy-pw".FromString(),
                ProxyTunnelType = ProxyTunnelType.Http,
            });

            AssertHost(client, "dav.lab.test", 443, "writer");
            Assert.Equal("dav-pw", Text(client.Password));
            Assert.True(client.UseSsl);
            Assert.Equal(("proxy.lab.test", 0x50, "relay", "proxy-pw", ProxyType.PROXY_TYPE_HTTP), (client.ProxyHost, client.ProxyPort, client.ProxyUser, Text(client.ProxyPassword), client.ProxyType));
        }

        [Fact]
        public void OtherKindsGetNoClient()
        {
            Assert.False(FtpFactory.TryCreateFtpControl(new TftpSettings(), out IDaldevelProtocolsClient client));
            Assert.Null(client);
        }
    }
}
