namespace Daldevel.Launcher.Api
{
    /// <summary>
    /// One SSH forward: Source and SourcePort is the listening end, Destination and
    /// DestinationPort the end it reaches (unused for Dynamic).
    /// </summary>
    public class PortForward
    {
        public PortForward(string source, int sourcePort, string destination, int destinationPort, PortForwardMode mode)
        {
            Source = source;
            SourcePort = sourcePort;
            Destination = destination;
            DestinationPort = destinationPort;
            Mode = mode;
        }

        public string Source { get; }
        public int SourcePort { get; }
        public string Destination { get; }
        public int DestinationPort { get; }
        public PortForwardMode Mode { get; }
    }
}
