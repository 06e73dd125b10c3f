using Daldevel.Hub.Interoperability.Common;
using Daldevel.Launcher.Api;
using Daldevel.Launcher.Hub.Models;
using Daldevel.Launcher.Hub.Models.SSHTunnel;
using Daldevel.Launcher.Hub.Models.Telnet;
using Xunit;

namespace Daldevel.Tests.Hub
{
    public class HubModelTests
    {
        // The setters of the entry wrappers keep ints, enums and embedded port forwards in the
        // entry, where a new wrapper reads them back into its launcher settings.
        [Fact]
        public void AnEntryKeepsTheIntegersEnumsAndPortForwardSetOnItsModel()
        {
            var entry = new AssetEntry { Properties = new AssetProperty[0], Credentials = new AssetCredentials { Username = "bob" } };
            new SSHTunnelModel(entry)
            {
                HostPort = 2222,
                InternetProtocol = Daldevel.Hub.InternetProtocol.IPv6,
                PortForward = new PortForwardModel(new AssetEmbeddedEntry { Properties = new AssetProperty[0] })
                {
                    Source = "localhost", SourcePort = 8080, Destination = "db.test", DestinationPort = 5432
                }
            };

            var settings = Assert.IsType<SshTunnelSettings>(new SSHTunnelModel(entry).ToLauncherModel());

            Assert.Equal((2222, TerminalInternetProtocol.IPv6), (settings.Port, settings.InternetProtocol));
            var forward = Assert.Single(settings.PortForwards);
            Assert.Equal(("localhost", 8080, "db.test", 5432), (forward.Source, forward.SourcePort, forward.Destination, forward.DestinationPort));
        }

        // A Telnet entry that stores no proxy type opens without a proxy, and a string set to
        // null takes its property out of the entry.
        [Fact]
        public void ATelnetEntryWithoutAProxyTypeHasNoProxyAndANullStringClearsItsProperty()
        {
            var entry = new AssetEntry { Properties = new AssetProperty[0], Credentials = new AssetCredentials { Username = "bob" } };
            new TelnetModel(entry) { ProxyHost = "proxy.test" }.ProxyHost = null;

            var settings = Assert.IsType<TelnetSettings>(new TelnetModel(entry).ToLauncherModel());

            Assert.Equal(TerminalProxyType.None, settings.ProxyType);
            Assert.Empty(entry.Properties);
        }
    }
}
