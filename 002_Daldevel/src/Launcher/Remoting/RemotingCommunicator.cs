using System;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;

namespace Daldevel.Launcher.Remoting
{
    /// <summary>
    /// A second instance's end of the single-instance channel: it calls the running instance.
    /// </summary>
    public static class RemotingCommunicator
    {
        private static readonly object channelLock = new object();
        private static IpcClientChannel channel;

        public static void ShowMainWindow()
        {
            GetProxy().ShowMainWindow();
        }

        public static void OpenSession(string[] parameters)
        {
            GetProxy().OpenSession(parameters);
        }

        private static IRemotingProxy GetProxy()
        {
            lock (channelLock)
            {
                if (channel == null)
                {
                    channel = new IpcClientChannel();
                    ChannelServices.RegisterChannel(channel, false);
                }
            }

            return (IRemotingProxy)Activator.GetObject(typeof(IRemotingProxy), $"ipc://{RemotingProxy.PortName}/{RemotingProxy.ObjectUri}");
        }
    }
}
