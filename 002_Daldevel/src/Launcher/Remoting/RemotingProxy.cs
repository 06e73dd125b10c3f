using System;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;

namespace Daldevel.Launcher.Remoting
{
    /// <summary>
    /// The running instance's end of the single-instance channel: it serves a listener over an
    /// IPC channel of the current user and carries out what the listener receives.
    /// </summary>
    public class RemotingProxy
    {
        /// <summary>
        /// One channel per user, so that each user of a machine has a launcher of their own.
        /// </summary>
        internal static readonly string PortName = "Daldevel.Launcher." + Environment.UserName;
        internal const string ObjectUri = "Launcher";

        private IpcServerChannel channel;

        /// <summary>
        /// Throws RemotingException when another instance already serves the channel.
        /// </summary>
        public void Start(Type listenerType)
        {
            this.channel = new IpcServerChannel(PortName);
            ChannelServices.RegisterChannel(this.channel, false);
            RemotingConfiguration.RegisterWellKnownServiceType(listenerType, ObjectUri, WellKnownObjectMode.Singleton);
        }

        public void OpenSession(string[] parameters)
        {
            LauncherApp.Current.OpenSessionAsync(parameters);
        }
    }
}
