// Stand-in for the AMT KVM proxy (Daldevel.AMT): the real one opens the Intel AMT redirection
// connection to the host and serves it as VNC on a local port. There is no redirection engine here:
// Start reports failure, so no local port is ever served.
using System;
using System.Security;

namespace Daldevel.AMT
{
    public class AmtConfiguration
    {
        public AmtConfiguration(string hostname, string username, SecureString password, bool useTls)
        {
            Hostname = hostname;
            Username = username;
            Password = password;
            UseTls = useTls;
        }

        public string Hostname { get; }
        public string Username { get; }
        public SecureString Password { get; }
        public bool UseTls { get; }
    }

    public delegate void AmtProxyDisconnectionEventHandler(AmtProxy proxy);

    public class AmtProxy
    {
        private readonly AmtConfiguration configuration;

        public AmtProxy(AmtConfiguration configuration)
        {
            this.configuration = configuration;
        }

        public event AmtProxyDisconnectionEventHandler OnDisconnection;

        /// <summary>
        /// The local port the VNC session connects to; 0 while no proxy runs.
        /// </summary>
        public int ProxyPort { get; private set; }

        public void Start()
        {
            throw new NotSupportedException($"The AMT KVM redirection to {configuration.Hostname} is not available in this build.");
        }

        public void Stop()
        {
            ProxyPort = 0;
        }
    }
}
