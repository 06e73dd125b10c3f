// Stand-in for the VMware console pieces: the vSphere API ticket (VimApi.VirtualMachineTicket), the
// client that asks vCenter or ESXi for a console ticket (VMWareClient) and the local proxy that
// serves that console as VNC (VMRCProxy). There is no vSphere client here: asking for a ticket
// reports failure, and the proxy never listens.
using System;

namespace VimApi
{
    public class VirtualMachineTicket
    {
        public string host;
        public string ticket;
    }
}

namespace Daldevel
{
    public class VMWareClient
    {
        private readonly string hostname;

        public VMWareClient(string hostname, string username, string password)
        {
            this.hostname = hostname;
        }

        public VimApi.VirtualMachineTicket AcquireWebMksTicket(string vmId)
        {
            throw new NotSupportedException($"No console ticket for the virtual machine {vmId} can be asked of {hostname} in this build.");
        }
    }

    public class VMRCProxy : IDisposable
    {
        public VMRCProxy(string hostname, string ticket)
        {
        }

        /// <summary>
        /// The local port the VNC session connects to; 0 while no proxy runs.
        /// </summary>
        public int Port { get; private set; }

        public void Start()
        {
            throw new NotSupportedException("The console proxy is not available in this build.");
        }

        public void Dispose()
        {
        }
    }
}
