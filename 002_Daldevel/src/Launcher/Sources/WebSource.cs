using System;
using System.Threading.Tasks;
using Daldevel.Launcher.Api;
using Daldevel.Launcher.Managers;
using Daldevel.Launcher.Misc;
using Daldevel.Launcher.Sources.Authentication;

namespace Daldevel.Launcher.Sources
{
    /// <summary>
    /// A server the launcher signs in to and reads entries from. LoginAsync and LogoutAsync keep
    /// State and LoginInfo; the derived source does the work in LoginCoreAsync and
    /// LogoutCoreAsync.
    /// </summary>
    public abstract class WebSource : ComponentObject
    {
        private TaskCompletionSource<bool> loginCompletion = new TaskCompletionSource<bool>();

        protected WebSource(ApplicationSettingsManager applicationSettingsManager)
        {
            ApplicationSettingsManager = applicationSettingsManager;
        }

        protected ApplicationSettingsManager ApplicationSettingsManager { get; }

        public abstract string DisplayName { get; }

        public WebSourceState State { get; private set; } = WebSourceState.Initial;

        public WebSourceLoginInfo LoginInfo { get; private set; }

        public abstract Task<Result<SessionSettings>> GetSettingsAsync(Guid id, Guid vaultId);

        /// <summary>
        /// Runs the whole login between the handler's BeginAsync and EndAsync. A failure, a
        /// cancellation included, comes back as a result holding the exception.
        /// </summary>
        public async Task<Result> LoginAsync(IWebSourceAuthProcessHandler handler)
        {
            if (loginCompletion.Task.IsCompleted)
            {
                loginCompletion = new TaskCompletionSource<bool>();
            }

            State = WebSourceState.LoggingIn;
            try
            {
                await handler.BeginAsync(this);
                try
                {
                    LoginInfo = await LoginCoreAsync(handler);
                }
                finally
                {
                    await handler.EndAsync(this);
                }

                // A source that ends its login without login info has failed; it has shown why.
                if (LoginInfo == null)
                {
                    State = WebSourceState.LoginFailed;
                    return Result<WebSourceLoginInfo>.FromError();
                }

                State = WebSourceState.LoggedIn;
                return Result<WebSourceLoginInfo>.FromSuccess(LoginInfo);
            }
            catch (Exception ex)
            {
                State = WebSourceState.LoginFailed;
                return Result<WebSourceLoginInfo>.FromException(ex);
            }
            finally
            {
                loginCompletion.TrySetResult(State == WebSourceState.LoggedIn);
            }
        }

        public async Task LogoutAsync()
        {
            State = WebSourceState.LoggingOut;
            try
            {
                await LogoutCoreAsync();
            }
            finally
            {
                LoginInfo = null;
                State = WebSourceState.LoggedOut;
            }
        }

        protected abstract Task<WebSourceLoginInfo> LoginCoreAsync(IWebSourceAuthProcessHandler handler);

        protected abstract Task LogoutCoreAsync();

        /// <summary>
        /// Waits for the login in progress, if any, to end.
        /// </summary>
        protected Task LoginCompletionAsync()
        {
            return State == WebSourceState.LoggingIn ? loginCompletion.Task : Task.CompletedTask;
        }

        protected virtual void ResetToInitialState()
        {
            LoginInfo = null;
            State = WebSourceState.Initial;
        }
    }
}
