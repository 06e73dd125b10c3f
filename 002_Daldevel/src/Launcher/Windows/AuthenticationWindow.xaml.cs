/*
 * Runs the interactive side of signing in to a web source. The login process calls the handler
 * methods, and each one either answers at once from saved settings when Automatic is set, or
 * switches the window to a tab and waits for the user. BeginAsync must run first, since it creates
 * the view model and the cancellation source that every wait uses; EndAsync marks the login as
 * over and closes the window. A wait ends through the view model's OnAction event: Next yields the
 * tab's value, while Cancel, closing the window or the shared token firing becomes a
 * CancellationException. The window shows itself as a modal dialog only once a prompt or an error
 * needs it.
 */
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Daldevel.Launcher.Authentication;
using Daldevel.Launcher.Components;
using Daldevel.Launcher.Helpers;
using Daldevel.Launcher.Managers;
using Daldevel.Launcher.Sources;
using Daldevel.Launcher.Sources.Authentication;
using Daldevel.Launcher.Sources.Dps;
using Daldevel.Launcher.Sources.Hub;
using Daldevel.Launcher.ViewModels;
using Daldevel.Launcher.TwoFactor.Duo;
using IdentityModel.Client;
using Microsoft.IdentityModel.Clients.ActiveDirectory;

namespace Daldevel.Launcher.Windows
{
    public partial class AuthenticationWindow : BaseWindow, IWebSourceAuthProcessHandler
    {
        /// <summary>
        /// Created by the first BeginAsync and kept on later calls; every prompt reads and writes
        /// its values through it.
        /// </summary>
        private AuthenticationWindowViewModel viewModel;
        private readonly ApplicationSettingsManager applicationSettingsManager;
        /// <summary>
        /// Made anew by each BeginAsync; until then CancellationToken cannot be read, while
        /// OnClosed allows it to be null.
        /// </summary>
        private CancellationTokenSource cancellationTokenSource;
        /// <summary>
        /// Set by EndAsync so that closing the window afterwards is not taken as a cancel, and so
        /// that a queued ShowDialog is skipped.
        /// </summary>
        private bool ended;

        public AuthenticationWindow(ApplicationSettingsManager applicationSettingsManager)
        {
            InitializeComponent();
            this.applicationSettingsManager = applicationSettingsManager;
        }

        public CancellationToken CancellationToken => cancellationTokenSource.Token;

        /// <summary>
        /// When true, the handler methods answer from saved settings where they can instead of
        /// asking; ShowErrorAsync clears it.
        /// </summary>
        public bool Automatic { get; set; }

        public async Task BeginAsync(WebSource webSource)
        {
            // The logo and view model are made on the main thread because FindResource and
            // DataContext belong to the window. A DvlsWebSource or HubWebSource gets a logo; any
            // other source gets none.
            await LauncherApp.Current.Get<ThreadManager>().InvokeOnMainThreadAsync(() =>
            {
                if (webSource is DvlsWebSource)
                {
                    webSource.AddComponent<WebSourceLogoComponent>(new WebSourceLogoComponent(ImageHelper.GetSvgImageSource((Uri)FindResource("dvls"))));
                }
                else if (webSource is HubWebSource)
                {
                    webSource.AddComponent<WebSourceLogoComponent>(new WebSourceLogoComponent(ImageHelper.GetSvgImageSource((Uri)FindResource("hub"))));
                }

                // The ?? keeps the first view model, so a second BeginAsync leaves the window
                // bound to the first web source.
                DataContext = viewModel = viewModel ?? new AuthenticationWindowViewModel(webSource);
            });

            cancellationTokenSource = new CancellationTokenSource();

            // A Cancel (next is false) closes the window and cancels the token that every pending
            // wait is registered on; Next is handled by WaitForActionAsync's own handler.
            viewModel.OnAction += (bool next) =>
            {
                if (next)
                {
                    return;
                }

                Close();
                cancellationTokenSource.Cancel();
            };
        }

        public Task EndAsync(WebSource webSource)
        {
            // Set before the close so that OnClosed sees the login as finished and does not
            // cancel.
            ended = true;
            return LauncherApp.Current.Get<ThreadManager>().InvokeOnMainThreadAsync(Close);
        }

        /// <summary>
        /// Closing the window while the login still waits for the user cancels it, as Cancel does.
        /// </summary>
        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);

            if (!ended)
            {
                cancellationTokenSource?.Cancel();
            }
        }

        private void ShowDialogWindow()
        {
            // Queued, never run in place: ShowDialog returns only once the window closes, and the
            // caller goes on to wait for the user's answer in it. A login already over shows nothing.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                if (!IsVisible && !ended)
                {
                    ShowDialog();
                }
            }));
        }

        /// <summary>
        /// An error always needs the user, so Automatic is turned off for the rest of this login
        /// and later prompts ask instead of using saved values.
        /// </summary>
        public Task ShowErrorAsync(string message)
        {
            // We normally do not want this dialog to be shown when no user interaction is required
            Automatic = false;

            // Display the dialog if needed
            ShowDialogWindow();

            return LauncherApp.Current.Get<ThreadManager>().InvokeOnMainThreadAsync(() => viewModel.ErrorMessage = message);
        }

        private Task SelectTabAsync(TabItem tab)
        {
            // Display the dialog if needed
            ShowDialogWindow();

            return LauncherApp.Current.Get<ThreadManager>().InvokeOnMainThreadAsync(() => tabControl.SelectedItem = tab);
        }

        public async Task<AzureADCredentials> GetAzureADCredentialsAsync(AzureADAuthenticationParameters parameters)
        {
            // Tokens are cached in an authcache file in the option directory so that a later
            // silent call can reuse them; the authority is the tenant's sign-in endpoint.
            var authenticationContext = new AuthenticationContext("https://login.microsoftonline.com/" + parameters.TenantID, new FilesBasedAdalV3TokenCache(System.IO.Path.Combine(LauncherApp.Current.Get<FileManager>().OptionDirectory, "authcache")));

            AuthenticationResult result;

            try
            {
                // With a saved username in automatic mode, the cache is tried first. If ADAL
                // reports a silent failure or says interaction is required, the code falls back to
                // the interactive prompt with that user filled in; any other ADAL error
                // propagates.
                if (Automatic && !string.IsNullOrWhiteSpace(applicationSettingsManager.Settings.WebSourceUsername))
                {
                    try
                    {
                        result = await authenticationContext.AcquireTokenSilentAsync(parameters.ResourceID, parameters.ClientID, new UserIdentifier(applicationSettingsManager.Settings.WebSourceUsername, UserIdentifierType.OptionalDisplayableId));
                    }
                    catch (AdalException e)
                    {
                        if (e.ErrorCode == AdalError.FailedToAcquireTokenSilently || e.ErrorCode == AdalError.InteractionRequired)
                        {
                            // https://github.com/Azure-Samples/AAD-Password-Grant-DotNet/blob/master/PublicClient/Program.cs#L41
                            // Acquires security token from the authority.
                            result = await authenticationContext.AcquireTokenAsync(parameters.ResourceID, parameters.ClientID, new Uri(parameters.RedirectUri), new PlatformParameters(PromptBehavior.Always), new UserIdentifier(applicationSettingsManager.Settings.WebSourceUsername, UserIdentifierType.OptionalDisplayableId));
                        }
                        else
                        {
                            throw;
                        }
                    }
                }
                else
                {
                    // Without a saved username, or outside automatic mode, the user always gets
                    // the sign-in prompt.
                    result = await authenticationContext.AcquireTokenAsync(parameters.ResourceID, parameters.ClientID, new Uri(parameters.RedirectUri), new PlatformParameters(PromptBehavior.Always));
                }

                return new AzureADCredentials(result.UserInfo.DisplayableId, result.AccessToken);
            }
            catch (AdalServiceException e) 
            {
                // A user closing the ADAL prompt is logged and raised as CancellationException,
                // the same way a cancelled tab ends.
                if (e.ErrorCode == "authentication_canceled")
                {
                    LauncherApp.Current.Get<LogManager>().LogException(e);

                    throw new CancellationException();
                }

                throw;
            }
        }

        public Task<LoginMethod> GetLoginMethodAsync(LoginMethod[] availableLoginMethods)
        {
            // Check if the login method is automatic
            if (Automatic && applicationSettingsManager.Settings.WebSourceLoginMethod != LoginMethod.None)
            {
                return Task.FromResult(applicationSettingsManager.Settings.WebSourceLoginMethod);
            }

            // The list is set before the tab is shown so that the user chooses among the methods
            // passed in.
            viewModel.LoginMethods = availableLoginMethods;
            return WaitForActionAsync(loginMethodTab, () => viewModel.LoginMethod);
        }

        public Task<string> GetUrlAsync()
        {
            if (Automatic && !string.IsNullOrEmpty(applicationSettingsManager.Settings.WebSourceUrl))
            {
                return Task.FromResult(applicationSettingsManager.Settings.WebSourceUrl);
            }

            viewModel.Url = applicationSettingsManager.Settings.LastWebSourceUrl;

            // The entered URL is stored as LastWebSourceUrl when Next is pressed, so it fills the
            // field next time.
            return WaitForActionAsync(urlTab, () => applicationSettingsManager.Settings.LastWebSourceUrl = viewModel.Url);
        }

        public Task<string> GetGoogleAuthenticatorCodeAsync()
        {
            return WaitForActionAsync(googleAuthenticatorTab, () => viewModel.TwoFactorCode);
        }

        public Task<string> GetEmailCodeAsync()
        {
            return WaitForActionAsync(emailTab, () => viewModel.TwoFactorCode);
        }

        public Task<string> GetSmsCodeAsync()
        {
            return WaitForActionAsync(smsTab, () => viewModel.TwoFactorCode);
        }

        public Task<string> GetYubikeyCodeAsync()
        {
            return WaitForActionAsync(yubikeyTab, () => viewModel.TwoFactorCode);
        }

        public Task<string> GetDuoSmsCodeAsync()
        {
            return WaitForActionAsync(duoSmsTab, () => viewModel.TwoFactorCode);
        }

        public Task<DuoTwoFactorDeviceChoice> GetDuoDeviceAsync(DuoTwoFactorDevice[] devices)
        {
            viewModel.DuoDevices = devices;
            // The Next button starts disabled on this tab, unlike on the others; the result pairs
            // the chosen device with the chosen capability.
            return WaitForActionAsync(duoDeviceSelectionTab, () => new DuoTwoFactorDeviceChoice(viewModel.DuoDevice, viewModel.DuoCapability), false);
        }

        public Task<BasicCredentials> GetBasicCredentialsAsync()
        {
            // Answers without the window only when automatic mode is on, a username and URL are
            // saved, and the credential store holds a password for that URL. Otherwise the user is
            // asked, with the last username filled in and saved again on Next.
            if (Automatic && !string.IsNullOrWhiteSpace(applicationSettingsManager.Settings.WebSourceUsername) && !string.IsNullOrWhiteSpace(applicationSettingsManager.Settings.WebSourceUrl) && LauncherApp.Current.Get<CredentialManager>().TryGetPassword(applicationSettingsManager.Settings.WebSourceUrl, out var password))
            {
                return Task.FromResult(new BasicCredentials(applicationSettingsManager.Settings.WebSourceUsername, password));
            }

            viewModel.Username = applicationSettingsManager.Settings.LastWebSourceUsername;
            return WaitForActionAsync(basicCredentialsTab, () => new BasicCredentials(applicationSettingsManager.Settings.LastWebSourceUsername = viewModel.Username, viewModel.SecurePassword));
        }

        public Task<System.Security.SecureString> GetMasterKeyAsync()
        {
            return WaitForActionAsync(masterKeyTab, () => viewModel.SecureMasterKey);
        }

        /// <summary>
        /// Shows the tab, enables its controls and waits for one OnAction. Next runs result on a
        /// pool thread and completes with its value. Cancel, or the shared token firing, cancels
        /// the wait, which is thrown as CancellationException. The controls are disabled again only
        /// when a value is returned.
        /// </summary>
        private async Task<T> WaitForActionAsync<T>(TabItem tab, Func<T> result, bool nextButtonEnabled = true)
        {
            await SelectTabAsync(tab);

            viewModel.ControlsEnabled = true;
            viewModel.NextButtonEnabled = nextButtonEnabled;

            var tcs = new TaskCompletionSource<T>();

            // Declared before it is assigned so that the lambda can unsubscribe itself after its
            // first action.
            System.Action<bool> actionEventHandler = null;

            actionEventHandler = (bool next) =>
            {
                // I am so sorry about this, but await inside an event handler is not supported out-of-the-box
                Task.Run(() =>
                {
                    if (next)
                    {
                        // A successful Next clears any error shown by ShowErrorAsync.
                        viewModel.ErrorMessage = null;
                        tcs.SetResult(result());
                    }
                    else
                    {
                        tcs.TrySetCanceled();
                    }

                    viewModel.OnAction -= actionEventHandler;
                });
            };

            viewModel.OnAction += actionEventHandler;

            // The registration ties the wait to BeginAsync's token, so closing the window or
            // pressing Cancel ends it; disposing the registration removes it once the wait is
            // done.
            using (CancellationToken.Register(() => tcs.TrySetCanceled()))
            {
                // WhenAny does not throw for a cancelled task, so cancellation is checked by
                // status below instead of by exception.
                await Task.WhenAny(tcs.Task);
            }

            if (tcs.Task.Status == TaskStatus.Canceled)
            {
                throw new CancellationException();
            }

            viewModel.ControlsEnabled = false;

            return tcs.Task.Result;
        }

        public DaldevelLoginCredentials GetDaldevelLoginCredentials(DaldevelLoginAuthenticationParameters parameters)
        {
            // Unlike the other handler methods, this one runs synchronously and never touches the
            // window.
            return DaldevelLoginAuthenticationHandler.Login(parameters);
        }

        // A password box cannot be bound: what the user types goes to the view model by hand.
        private void PasswordBox_PasswordChanged(object sender, RoutedEventArgs e)
        {
            viewModel.SecurePassword = ((PasswordBox)sender).SecurePassword;
        }

        private void MasterKeyBox_PasswordChanged(object sender, RoutedEventArgs e)
        {
            viewModel.SecureMasterKey = ((PasswordBox)sender).SecurePassword;
        }
    }
}
