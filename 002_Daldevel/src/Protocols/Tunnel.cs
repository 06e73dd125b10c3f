/*
 * Holds one forwarding endpoint pair as plain settable properties, with no validation.
 */
namespace Daldevel.Protocols
{
    public class Tunnel
    {
        public Tunnel(string sourceHost, int sourcePort, string destinationHost, int destinationPort)
        {
            this.SourceHost = sourceHost;
            this.SourcePort = sourcePort;
            this.DestinationHost = destinationHost;
            this.DestinationPort = destinationPort;
        }

        /// <summary>
        /// Source-only form: DestinationHost is null and DestinationPort is 0.
        /// </summary>
        public Tunnel(string sourceHost, int sourcePort)
        {
            this.SourceHost = sourceHost;
            this.SourcePort = sourcePort;
            this.DestinationHost = null;
            this.DestinationPort = 0;
        }

        public string SourceHost
        {
            get;
            set;
        }

        public int SourcePort
        {
            get;
            set;
        }

        public string DestinationHost
        {
            get;
            set;
        }

        public int DestinationPort
        {
            get;
            set;
        }
    }
}
