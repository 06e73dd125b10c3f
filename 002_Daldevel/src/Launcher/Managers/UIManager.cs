/*
 * Declares the dialogs, windows and prompts that other managers call, leaving each to a
 * platform-specific subclass; all are asynchronous.
 */
using Daldevel.Launcher.Sources;
using Daldevel.Launcher.Sources.Authentication;
using System.Security;
using System.Threading.Tasks;

using Daldevel.Launcher.Misc;
using System;

namespace Daldevel.Launcher.Managers
{
    public abstract class UIManager : Manager
    {       

        public abstract Task<SecureString> GetPasswordAsync();
        /// <summary>
        /// Callers pass a resource string naming which secret is asked for, such as a gateway
        /// password or a key passphrase.
        /// </summary>
        public abstract Task<SecureString> GetCustomPasswordAsync(string passwordType);
        public abstract Task<WaykPfpResult> GetWaykPromptForPermissionAsync();
        /// <summary>
        /// SessionManager treats a null result as the user declining and does not open the session.
        /// </summary>
        public abstract Task<SessionCredentials> GetSessionCredentialsAsync(SessionCredentials actualCredentials, bool domainIsSupported);
        public abstract Task ShowMessageAsync(string message, string title);
        public abstract Task ShowMainWindowAsync();
        public abstract Task ShowErrorWindowAsync(Exception ex);
        public abstract Task ShowSendErrorReportWindowAsync(Exception ex);
        public abstract Task<bool> ShowInitialConnectionWindowAsync();
        public abstract Task<string> GetFilename();
        public abstract Task<IWebSourceAuthProcessHandler> CreateAuthProcessHandlerAsync(bool automatic);
        public abstract Task ShowUpdateManagerWindow(Version currentVersion, Version newVersion, string downloadUrl);
    }
}
