/*
 * Declares a manager whose five public virtual methods have empty bodies, so calls do nothing
 * unless a subclass overrides them.
 */
namespace Daldevel.Launcher.Managers
{
    public class SingleInstanceManager : Manager
    {
        public virtual void CommunicatorShowMainWindow()
        {
        }

        public virtual void CommunicatorOpenSession(string[] parameters)
        {
        }

        public virtual void StartProxy()
        {
        }

        /// <summary>
        /// The parameters array is never read here, so even null passes.
        /// </summary>
        public virtual void ProxyOpenSession(string[] parameters)
        {
        }

        public virtual void ProxyShowMainWindow()
        {
        }
    }
}
