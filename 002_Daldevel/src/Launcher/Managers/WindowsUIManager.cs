using System;
using System.Security;
using System.Threading.Tasks;
using System.Windows;
using Daldevel.Launcher.DependencyServices;
using Daldevel.Launcher.Misc;
using Daldevel.Launcher.Sources;
using Daldevel.Launcher.Sources.Authentication;
using Daldevel.Launcher.Windows;
using Daldevel.Protocols;
using Microsoft.Win32;

namespace Daldevel.Launcher.Managers
{
    /// <summary>
    /// Asks the user through the launcher's windows. Each window is made and shown on the UI
    /// thread, whatever thread asks, and the answer goes back to the caller.
    /// </summary>
    [DependencyService(typeof(UIManager))]
    [DependencyService(typeof(WindowsUIManager))]
    public class WindowsUIManager : UIManager
    {
        private readonly ThreadManager threadManager;

        internal WindowsUIManager(ThreadManager threadManager)
        {
            this.threadManager = threadManager;
        }

        public override Task<SecureString> GetPasswordAsync()
        {
            return GetCustomPasswordAsync("Password");
        }

        public override Task<SecureString> GetCustomPasswordAsync(string passwordType)
        {
            return threadManager.InvokeOnMainThreadAsync(() =>
            {
                var window = new InputWindow();
                return window.ShowDialog(passwordType, passwordType, true) == true ? window.Result : null;
            });
        }

        /// <summary>
        /// The name and the message the remote user sees when asked for permission; null when
        /// the user cancels.
        /// </summary>
        public override Task<WaykPfpResult> GetWaykPromptForPermissionAsync()
        {
            return threadManager.InvokeOnMainThreadAsync(() =>
            {
                var friendlyName = GetInput("Wayk", "Your name, shown to the remote user", null);
                var friendlyText = friendlyName == null ? null : GetInput("Wayk", "Your message to the remote user", null);
                return friendlyText == null ? null : new WaykPfpResult(friendlyName, friendlyText);
            });
        }

        public override Task<SessionCredentials> GetSessionCredentialsAsync(SessionCredentials actualCredentials, bool domainIsSupported)
        {
            return threadManager.InvokeOnMainThreadAsync(() =>
            {
                var username = GetInput("Credentials", "User name", actualCredentials.Username);
                if (username == null)
                {
                    return null;
                }

                string domain = null;
                if (domainIsSupported && (domain = GetInput("Credentials", "Domain", actualCredentials.Domain)) == null)
                {
                    return null;
                }

                var window = new InputWindow();
                return window.ShowDialog("Credentials", "Password", true) == true ? new SessionCredentials(username, domain, window.Result) : null;
            });
        }

        public override Task ShowMessageAsync(string message, string title)
        {
            return threadManager.InvokeOnMainThreadAsync(() =>
            {
                new MessageWindow().ShowDialog(title, message, MessageWindowButtons.Ok);
            });
        }

        public override Task ShowMainWindowAsync()
        {
            return threadManager.InvokeOnMainThreadAsync(() =>
            {
                var mainWindow = App.Current.MainWindow ?? (App.Current.MainWindow = new MainWindow());
                mainWindow.Show();
                if (mainWindow.WindowState == WindowState.Minimized)
                {
                    mainWindow.WindowState = WindowState.Normal;
                }

                mainWindow.Activate();
            });
        }

        public override Task ShowErrorWindowAsync(Exception ex)
        {
            return threadManager.InvokeOnMainThreadAsync(() =>
            {
                new ExceptionWindow(ex).ShowDialog();
            });
        }

        public override Task ShowSendErrorReportWindowAsync(Exception ex)
        {
            return threadManager.InvokeOnMainThreadAsync(() =>
            {
                new SendErrorReportWindow(ex).ShowDialog();
            });
        }

        /// <summary>
        /// The first connection: the user chooses a DVLS server or a Hub, then signs in to it; true
        /// once signed in. The sign-in runs off the UI thread: the web source's requests wait on
        /// their answers.
        /// </summary>
        public override async Task<bool> ShowInitialConnectionWindowAsync()
        {
            var webSourceType = await threadManager.InvokeOnMainThreadAsync(() =>
            {
                var window = new InitialConnectionWindow();
                return window.ShowDialog() == true ? window.WebSourceType : null;
            });
            if (webSourceType == null)
            {
                return false;
            }

            var webSource = (WebSource)LauncherApp.Current.Get<IDependencyService>().CreateInstance(webSourceType);
            return await Task.Run(() => LauncherApp.Current.Get<WebSourceManager>().TryLoginAsync(false, webSource));
        }

        public override Task<string> GetFilename()
        {
            return threadManager.InvokeOnMainThreadAsync(() =>
            {
                var dialog = new OpenFileDialog();
                return dialog.ShowDialog() == true ? dialog.FileName : null;
            });
        }

        public override Task<IWebSourceAuthProcessHandler> CreateAuthProcessHandlerAsync(bool automatic)
        {
            return threadManager.InvokeOnMainThreadAsync<IWebSourceAuthProcessHandler>(() => new AuthenticationWindow(LauncherApp.Current.Get<ApplicationSettingsManager>())
            {
                Automatic = automatic
            });
        }

        public override Task ShowUpdateManagerWindow(Version currentVersion, Version newVersion, string downloadUrl)
        {
            return threadManager.InvokeOnMainThreadAsync(() =>
            {
                new UpdateAvailableWindow(currentVersion, newVersion, downloadUrl).ShowDialog();
            });
        }

        /// <summary>
        /// Waits, showing the window, for the account sign-in in the browser: true when it
        /// succeeded, null when it timed out, false when the user cancelled.
        /// </summary>
        public bool? ShowAuthenticationLoadingWindow()
        {
            return threadManager.InvokeOnMainThread(() =>
            {
                using (var window = new AuthenticationLoadingWindow())
                {
                    return window.ShowDialog();
                }
            });
        }

        /// <summary>
        /// The text the user enters; null when the user cancels.
        /// </summary>
        public Task<string> GetInputAsync(string title, string text)
        {
            return threadManager.InvokeOnMainThreadAsync(() => GetInput(title, text, null));
        }

        /// <summary>
        /// Asks whether to trust a host key that is unknown or has changed.
        /// </summary>
        public Task<SshServerAuthenticationResponse> ShowSshServerAuthActionSheetAsync(string fingerprint)
        {
            return threadManager.InvokeOnMainThreadAsync(() =>
            {
                var window = new CertificateResponseWindow();
                window.SetViewModel(true, fingerprint);
                window.ShowDialog();

                // A window closed without an answer aborts, as Cancel does.
                return window.Result == 0 ? SshServerAuthenticationResponse.SSH_SERVER_AUTHENTICATION_ABORT : (SshServerAuthenticationResponse)window.Result;
            });
        }

        private static string GetInput(string title, string text, string input)
        {
            var window = new InputWindow();
            window.viewModel.Input = input;
            return window.ShowDialog(title, text, false) == true ? window.viewModel.Input ?? string.Empty : null;
        }
    }
}
