using System;
using Daldevel.Launcher.Managers;

namespace Daldevel.Launcher.Remoting
{
    /// <summary>
    /// Served by the running instance; a second instance calls it to hand over its arguments.
    /// </summary>
    public class RemotingListener : MarshalByRefObject, IRemotingProxy
    {
        public void OpenSession(string[] parameters)
        {
            LauncherApp.Current.Get<WindowsSingleInstanceManager>().ProxyOpenSession(parameters);
        }

        public void ShowMainWindow()
        {
            LauncherApp.Current.Get<WindowsSingleInstanceManager>().ProxyShowMainWindow();
        }

        /// <summary>
        /// Lives as long as the process, not for the default lease time.
        /// </summary>
        public override object InitializeLifetimeService()
        {
            return null;
        }
    }
}
