/*
 * Groups the two sides of single-instance hand-off. Communicator methods forward requests through
 * the static RemotingCommunicator, and Proxy methods act on this process's RemotingProxy or
 * application.
 */
using Daldevel.Launcher.DependencyServices;
using Daldevel.Launcher.Remoting;

namespace Daldevel.Launcher.Managers
{
    [DependencyService(typeof(WindowsSingleInstanceManager))]
    public class WindowsSingleInstanceManager : Manager
    {
        private readonly RemotingProxy proxy;

        public WindowsSingleInstanceManager()
        {
            proxy = new RemotingProxy();
        }

        public void CommunicatorShowMainWindow()
        {
            RemotingCommunicator.ShowMainWindow();
        }

        public void CommunicatorOpenSession(string[] parameters)
        {
            RemotingCommunicator.OpenSession(parameters);
        }

        public virtual void StartProxy()
        {
            // The proxy is created in the constructor but starts only when StartProxy is called,
            // with RemotingListener passed as its type.
            proxy.Start(typeof(RemotingListener));
        }

        public virtual void ProxyOpenSession(string[] parameters)
        {
            proxy.OpenSession(parameters);
        }

        public void ProxyShowMainWindow()
        {
            // Does not go through the proxy; it asks the running App to show its main window
            // without awaiting the task.
            App.Current.ShowMainWindowAsync();
        }
    }
}
