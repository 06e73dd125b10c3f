/*
 * Connects the launcher to the server through DvlsWebClient and runs the interactive login.
 * ConnectAsync keeps asking the handler for a URL until a server-information request succeeds.
 * That request sets webClient and serverInformation, which the choice of login method and the
 * Azure AD parameters depend on. Membership or Azure AD login then goes through GenericLoginAsync,
 * which calls itself again after each two-factor prompt until the server reports success or a
 * non-two-factor error. After login, account info is read and a repeating timer validates the
 * token shortly before it expires, starting a new login when validation fails. Session settings,
 * session logging and quick-launch search all use the same client; logout stops the timer and
 * clears it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security;
using System.Threading.Tasks;
using System.Timers;
using Daldevel.Launcher.Api;
using Daldevel.Launcher.Managers;
using Daldevel.Launcher.Misc;
using Daldevel.Launcher.Sources.Authentication;
using Daldevel.Launcher.Sources.Common;
using Daldevel.Launcher.Sources.Common.Entities;
using Daldevel.Launcher.Sources.Dps.Entities;
using Daldevel.Launcher.Sources.Dps.Enums;
using Daldevel.Launcher.TwoFactor;
using Daldevel.Launcher.TwoFactor.Duo;
using LoginEntity = Daldevel.Launcher.Sources.Dps.Entities.LoginEntity;
using Timer = System.Timers.Timer;

namespace Daldevel.Launcher.Sources.Dps
{
    public class DvlsWebSource : WebSource, ILogSessionStateWebSource, IQuickLaunchWebSource
    {
        /// <summary>
        /// Replaced only after a URL answers successfully. DvlsWebClient reads it through WebClient
        /// to copy fresh credentials after a re-login.
        /// </summary>
        private DvlsWebClient webClient;
        private ServerInformation serverInformation;
        private LoginEntity loginEntity;

        /// <summary>
        /// Created anew by each completed LoginCoreAsync, and stopped and disposed on logout or on
        /// failed token validation.
        /// </summary>
        private Timer timerKeepTokenAlive;

        public string Url { get; private set; }

        internal DvlsWebClient WebClient => webClient;

        public DvlsWebSource(ApplicationSettingsManager applicationSettingsManager) : base(applicationSettingsManager)
        {
        }

        public override string DisplayName => UIResources.lblDVLS;

        /// <summary>
        /// A login still in progress is awaited first, so callers racing with the sign-in get
        /// settings instead of a not-connected error. Server and transport failures become error
        /// results with code 0; a successful response's data converts implicitly to the result.
        /// </summary>
        public override async Task<Result<SessionSettings>> GetSettingsAsync(Guid id, System.Guid vaultId = default(System.Guid))
        {
            if (State == WebSourceState.LoggingIn)
            {
                await LoginCompletionAsync();
            }

            if (State != WebSourceState.LoggedIn)
            {
                return Result<SessionSettings>.FromError(UIResources.lblError, MsgResources.NotConnectedToDVLS, 0);
            }

            try
            {
                InfoDataEntity<SessionSettings> response = await webClient.GetSessionSettingsAsync(id.ToString());

                if (response.Result == Common.Enums.SaveResult.Success)
                {
                    return response.Data;
                }

                return Result<SessionSettings>.FromError(MsgResources.ErrorOpeningSession, response.ErrorMessage, 0);
            }
            catch (Exception ex)
            {
                return Result<SessionSettings>.FromError(MsgResources.ErrorOpeningSession, ex.Message, 0);
            }
        }

        protected override async Task<WebSourceLoginInfo> LoginCoreAsync(IWebSourceAuthProcessHandler handler)
        {
            // Must run first, because it assigns webClient and serverInformation, which everything
            // below reads.
            Url = await ConnectAsync(handler);

            LoginEntity loginEntity;
            LoginMethod loginMethod = await GetLoginMethodAsync(handler);

            switch (loginMethod)
            {
                case LoginMethod.Membership:
                    loginEntity = await MembershipLoginAsync(handler);
                    break;

                case LoginMethod.AzureAD:
                    loginEntity = await AzureADLoginAsync(handler);
                    break;

                default:
                    throw new UnsupportedLoginMethodException(loginMethod);
            }

            this.loginEntity = loginEntity;

            var sessionInfo = await webClient.GetAccountInfoAsync();

            // The interval is the token lifetime in minutes minus 30 seconds. For example,
            // TokenValidTime 10 gives 600000 − 30000 = 570000 ms. A lifetime of 0 gives a negative
            // interval, which Timer rejects, so TokenValidTime must be at least 1. AutoReset
            // defaults to true, so the timer keeps firing until stopped.
            timerKeepTokenAlive = new Timer((60 * 1000 * serverInformation.TokenValidTime) - (30 * 1000));
            timerKeepTokenAlive.Elapsed += TimerKeepTokenAliveOnElapsed;
            timerKeepTokenAlive.Start();

            return new WebSourceLoginInfo
            (
                Url,
                sessionInfo.Data.GravatarUrl,
                sessionInfo.Data.UserName,
                loginMethod
            );
        }

        /// <summary>
        /// Runs on a pool thread. The work is queued with Task.Run and its task discarded, so every
        /// exception is caught and logged inside rather than reaching the timer.
        /// </summary>
        private void TimerKeepTokenAliveOnElapsed(object sender, ElapsedEventArgs e)
        {
            _ = Task.Run(async () =>
            {
                try
                {
                    if (webClient == null)
                    {
                        return;
                    }

                    bool isLoggedIn;

                    try
                    {
                        // A failed validation call counts the same as an invalid token.
                        isLoggedIn = (await webClient.ValidateTokenAsync()).Data;
                    }
                    catch
                    {
                        isLoggedIn = false;
                    }

                    if (!isLoggedIn)
                    {
                        // The timer is stopped before re-login so it cannot fire again during the
                        // sign-in; a completed LoginCoreAsync creates a new one.
                        timerKeepTokenAlive?.Stop();
                        timerKeepTokenAlive?.Dispose();
                        await LauncherApp.Current.Get<WebSourceManager>().TryLoginAsync<DvlsWebSource>(true);
                    }

                }
                catch (Exception ex)
                {
                    LauncherApp.Current.Get<LogManager>().LogException(ex, true);
                }
            });
        }

        /// <summary>
        /// Each pass asks the handler for a URL and probes it at url + "/api/". A failing URL shows
        /// its error, is logged, and leads to another prompt. Cancellation, checked before each
        /// pass, ends the loop with CancellationException.
        /// </summary>
        private async Task<string> ConnectAsync(IWebSourceAuthProcessHandler handler)
        {
            while (!handler.CancellationToken.IsCancellationRequested)
            {
                string url = FixUrl(await handler.GetUrlAsync());

                try
                {
                    var webClient = new DvlsWebClient(url + "/api/");

                    var serverInformationEntity = await webClient.GetServerInformationAsync(handler.CancellationToken);
                    // The field is assigned only after the probe succeeds, so an unreachable URL
                    // never replaces the working client.
                    this.webClient = webClient;

                    serverInformation = serverInformationEntity.Data;

                    return url;
                }
                catch (CancellationException)
                {
                    throw;
                }
                catch (Exception ex)
                {
                    // An exception caused by cancelling is reported as cancellation rather than
                    // shown to the user as an error.
                    if (handler.CancellationToken.IsCancellationRequested)
                    {
                        throw new CancellationException();
                    }

                    await handler.ShowErrorAsync(ex.Message);
                    LauncherApp.Current.Get<LogManager>().LogException(ex, true);
                }
            }

            throw new CancellationException();
        }

        /// <summary>
        /// With zero or one method the user is not asked: the single method is returned, or the
        /// enum's default value when there are none.
        /// </summary>
        private async Task<LoginMethod> GetLoginMethodAsync(IWebSourceAuthProcessHandler handler)
        {
            var availableLoginMethods = GetAvailableLoginMethods().ToArray();

            if (availableLoginMethods.Length < 2)
            {
                return availableLoginMethods.FirstOrDefault();
            }

            return await handler.GetLoginMethodAsync(availableLoginMethods);
        }

        /// <summary>
        /// The password stays a SecureString here so GenericLoginAsync can store it after a
        /// successful login.
        /// </summary>
        private async Task<LoginEntity> MembershipLoginAsync(IWebSourceAuthProcessHandler handler)
        {
            BasicCredentials credentials = await handler.GetBasicCredentialsAsync();

            LoginParameters loginParameters = new LoginParameters(credentials.Username, null, null, Environment.MachineName, Environment.UserName, LauncherApp.Current.Get<DeviceManager>().Platform);

            return await GenericLoginAsync(handler, loginParameters, credentials.Password);
        }

        private async Task<LoginEntity> AzureADLoginAsync(IWebSourceAuthProcessHandler handler)
        {
            AzureADCredentials credentials = await handler.GetAzureADCredentialsAsync(new AzureADAuthenticationParameters(serverInformation.AzureADTenantID, serverInformation.AzureADResourceId, serverInformation.AzureADClientID, serverInformation.AzureADRedirectUri));

            // Set before login so the Authorization header goes out with the login request itself.
            // No password is passed, so nothing gets stored on success.
            webClient.BearerToken = credentials.BearerToken;

            LoginParameters loginParameters = new LoginParameters(credentials.Username, null, null, Environment.MachineName, Environment.UserName, LauncherApp.Current.Get<DeviceManager>().Platform, true);

            return await GenericLoginAsync(handler, loginParameters, null);
        }

        /// <summary>
        /// Two-factor handlers add fields to the same loginParameters and call back here, so one
        /// login can make several server round trips. Any outcome other than success or a
        /// recognized two-factor result throws WebClientException with the localized text of the
        /// server's login result.
        /// </summary>
        private async Task<LoginEntity> GenericLoginAsync(IWebSourceAuthProcessHandler handler, LoginParameters loginParameters, SecureString password)
        {
            // Reset on every pass because EncryptPassword clears Password after encrypting it.
            // Without this, the retry after a two-factor prompt would send no password.
            loginParameters.Password = SecureStringHelper.ToString(password);

            InfoDataEntity<LoginEntity> dataEntity = await webClient.LoginWithPartialAsync(loginParameters.UserName, loginParameters, handler.CancellationToken);

            switch (dataEntity.Result)
            {
                case Common.Enums.SaveResult.Success:
                    if (password?.Length > 0)
                    {
                        // The password is stored under the server URL only when a non-empty one
                        // was supplied, which excludes Azure AD logins.
                        LauncherApp.Current.Get<CredentialManager>().TryStorePassword(Url, password);
                    }
                    return dataEntity.Data;

                case Common.Enums.SaveResult.Error:
                    bool isTwoFactorLogin = dataEntity.Data.Result == ServerLoginResult.TwoFactorIsRequired ||
                                            dataEntity.Data.Result == ServerLoginResult.TwoFactorSecondStepIsRequired ||
                                            dataEntity.Data.Result == ServerLoginResult.TwoFactorSmsSended;

                    if (isTwoFactorLogin)
                    {
                        return await TwoFactorLoginAsync(handler, dataEntity.Data, loginParameters, password);
                    }
                    break;
            }

            throw new WebClientException(LauncherApp.Current.Get<LocalizationManager>().GetEnumText(dataEntity.Data.Result), dataEntity.DetailedErrorMessage);
        }

        /// <summary>
        /// Duo takes two rounds. TwoFactorSecondStepIsRequired asks for a device and capability;
        /// the server then answers TwoFactorSmsSended, which asks for the Duo SMS code. Any other
        /// Duo result, or an unlisted type, throws UnsupportedTwoFactorException.
        /// </summary>
        private Task<LoginEntity> TwoFactorLoginAsync(IWebSourceAuthProcessHandler handler, LoginEntity loginEntity, LoginParameters loginParameters, SecureString password)
        {
            switch (loginEntity.TwoFactorEntity.TwoFactorAuthenticationType)
            {
                case TwoFactorAuthenticationType.GoogleAuthenticator:
                    return GoogleAuthenticatorLoginAsync(handler, loginParameters, password);

                case TwoFactorAuthenticationType.Yubikey:
                    return YubikeyLoginAsync(handler, loginParameters, password);

                case TwoFactorAuthenticationType.Sms:
                    return SmsLoginAsync(handler, loginParameters, password);

                case TwoFactorAuthenticationType.Email:
                    return EmailLoginAsync(handler, loginParameters, password);

                case TwoFactorAuthenticationType.Duo:

                    if (loginEntity.Result == ServerLoginResult.TwoFactorSecondStepIsRequired)
                    {
                        return DuoFirstStepLoginAsync(handler, loginParameters, password, loginEntity.TwoFactorEntity.DuoDevices.Select(d => d.ToDuoTwoFactorDevice()).ToArray());
                    }

                    if (loginEntity.Result == ServerLoginResult.TwoFactorSmsSended)
                    {
                        return DuoSecondStepLoginAsync(handler, loginParameters, password, loginEntity.TwoFactorEntity.DuoDevices.Select(d => d.ToDuoTwoFactorDevice()).ToArray());
                    }
                    break;
            }

            throw new UnsupportedTwoFactorException((TwoFactorType)loginEntity.TwoFactorEntity.TwoFactorAuthenticationType);
        }

        private async Task<LoginEntity> DuoSecondStepLoginAsync(IWebSourceAuthProcessHandler handler, LoginParameters loginParameters, SecureString password, DuoTwoFactorDevice[] duodevices)
        {
            string smsCode = await handler.GetDuoSmsCodeAsync();
            // The code is sent both as TwoFactorID and inside the Twofactor XML.
            loginParameters.TwoFactorID = smsCode;
            loginParameters.Twofactor = new TwoFactorInfo { ValidationCode = smsCode }.ToXml();

            return await GenericLoginAsync(handler, loginParameters, password);
        }

        private async Task<LoginEntity> DuoFirstStepLoginAsync(IWebSourceAuthProcessHandler handler, LoginParameters loginParameters, SecureString password, DuoTwoFactorDevice[] duodevices)
        {
            DuoTwoFactorDeviceChoice choice = await handler.GetDuoDeviceAsync(duodevices);

            loginParameters.Twofactor = new TwoFactorInfo
            {
                // Yes, this is awful but the choice objects differ from the UI to here.
                DuoSelectedCapability = (DuoCapability)choice.Action,
                DuoSelectedDeviceID = choice.Device.Device
            }.ToXml();

            return await GenericLoginAsync(handler, loginParameters, password);
        }

        private async Task<LoginEntity> GoogleAuthenticatorLoginAsync(IWebSourceAuthProcessHandler handler, LoginParameters loginParameters, SecureString password)
        {
            string code = await handler.GetGoogleAuthenticatorCodeAsync();
            loginParameters.TwoFactorID = code;

            return await GenericLoginAsync(handler, loginParameters, password);
        }

        private async Task<LoginEntity> YubikeyLoginAsync(IWebSourceAuthProcessHandler handler, LoginParameters loginParameters, SecureString password)
        {
            string code = await handler.GetYubikeyCodeAsync();
            loginParameters.TwoFactorID = code;

            return await GenericLoginAsync(handler, loginParameters, password);
        }

        private async Task<LoginEntity> SmsLoginAsync(IWebSourceAuthProcessHandler handler, LoginParameters loginParameters, SecureString password)
        {
            // The server is asked to send the code before the user is prompted for it; the
            // parameters and result are not used.
            await webClient.SendSmsValidationCodeAsync(null);

            string code = await handler.GetSmsCodeAsync();
            loginParameters.TwoFactorID = code;

            return await GenericLoginAsync(handler, loginParameters, password);
        }

        private async Task<LoginEntity> EmailLoginAsync(IWebSourceAuthProcessHandler handler, LoginParameters loginParameters, SecureString password)
        {
            await webClient.SendEmailValidationCodeAsync(null);

            string code = await handler.GetEmailCodeAsync();
            loginParameters.TwoFactorID = code;

            return await GenericLoginAsync(handler, loginParameters, password);
        }

        /// <summary>
        /// Evaluated lazily. Both methods can be yielded, in which case GetLoginMethodAsync lets
        /// the user choose.
        /// </summary>
        private IEnumerable<LoginMethod> GetAvailableLoginMethods()
        {
            if (serverInformation == null)
            {
                yield break;
            }

            // We return membership if a lot of thing except when it's AzureAD only.
            if (serverInformation.AuthenticationWithMembership ||
                serverInformation.AuthenticationWithDatabase ||
                serverInformation.AuthenticationWithDomain)
            {
                yield return LoginMethod.Membership;
            }

            if (serverInformation.AuthenticationWithAzureAD)
            {
                yield return LoginMethod.AzureAD;
            }
        }

        protected override async Task LogoutCoreAsync()
        {
            // Stopped before the server logout so a timer tick cannot start a re-login while the
            // state is being cleared.
            timerKeepTokenAlive?.Stop();
            timerKeepTokenAlive?.Dispose();

            await webClient.LogOutAsync();

            ResetToInitialState();
        }

        protected override void ResetToInitialState()
        {
            base.ResetToInitialState();
            webClient = null;
            serverInformation = null;
            loginEntity = null;
        }

        private static string FixUrl(string url)
        {
            // This is for when the url is typed without a scheme - then we default to https.
            if (!url.StartsWith("http"))
            {
                return "https://" + url;
            }

            return url;
        }

        public async Task<Guid> LogSessionOpenedAsync(Guid id)
        {
            // The server's string is parsed as a Guid; a non-Guid value throws FormatException.
            return Guid.Parse((await webClient.AddLogEntryAsync(id).ConfigureAwait(false)).Data);
        }

        public Task LogSessionClosedAsync(Guid logID, int activeTime)
        {
            // Returns null instead of a task when there is no client, for example after logout.
            return webClient?.UpdateLogEntryEndAsync(logID, activeTime);
        }

        public string CreateQuickLaunchArgument(Guid sessionID)
        {
            // The session ID is formatted as a standard hyphenated Guid in the query string.
            return $"launcher://open/dvls?id={sessionID}";
        }

        public Task<Api.QuickLaunchQueryResult> MultiRepoSearch(string searchTerm)
        {
            // Returns null instead of a task when there is no client.
            return webClient?.GetSessionsByName(searchTerm);
        }
    }
}
