using System.Globalization;
using System.Resources;

namespace Daldevel.Launcher
{
    /// <summary>
    /// The strings of MsgResources.resx, in the Culture set here (the UI culture when null). Each
    /// property is named after its key; keep both files in step.
    /// </summary>
    public class MsgResources
    {
        private static ResourceManager resourceManager;

        public static ResourceManager ResourceManager => resourceManager ?? (resourceManager = new ResourceManager("Daldevel.Launcher.MsgResources", typeof(MsgResources).Assembly));

        public static CultureInfo Culture { get; set; }

        public static string AccessDenied => ResourceManager.GetString("AccessDenied", Culture);
        public static string CannotVerifyServerIdentity => ResourceManager.GetString("CannotVerifyServerIdentity", Culture);
        public static string ConnectionFailed => ResourceManager.GetString("ConnectionFailed", Culture);
        public static string DisconnectedFromRemoteHost => ResourceManager.GetString("DisconnectedFromRemoteHost", Culture);
        public static string ErrorConnectingToHost => ResourceManager.GetString("ErrorConnectingToHost", Culture);
        public static string ErrorOpeningSession => ResourceManager.GetString("ErrorOpeningSession", Culture);
        public static string InitializationFailed => ResourceManager.GetString("InitializationFailed", Culture);
        public static string InvalidUserNameOrPasswordPleaseVerifyYourCredentials => ResourceManager.GetString("InvalidUserNameOrPasswordPleaseVerifyYourCredentials", Culture);
        public static string InvitationStateInvalidPleaseContactYourAdministratorToRequestAnInvitation => ResourceManager.GetString("InvitationStateInvalidPleaseContactYourAdministratorToRequestAnInvitation", Culture);
        public static string LoginFailed => ResourceManager.GetString("LoginFailed", Culture);
        public static string NotConnectedToDVLS => ResourceManager.GetString("NotConnectedToDVLS", Culture);
        public static string NotConnectedToHub => ResourceManager.GetString("NotConnectedToHub", Culture);
        public static string PleaseEnterAValidEmail => ResourceManager.GetString("PleaseEnterAValidEmail", Culture);
        public static string Success => ResourceManager.GetString("Success", Culture);
        public static string TheIdentityOfXCouldNotBeVerified => ResourceManager.GetString("TheIdentityOfXCouldNotBeVerified", Culture);
        public static string UnableToAddBasicAuthenticationToUrlTheUrlIsInvalid => ResourceManager.GetString("UnableToAddBasicAuthenticationToUrlTheUrlIsInvalid", Culture);
        public static string UnableToConnectToHostX => ResourceManager.GetString("UnableToConnectToHostX", Culture);
        public static string UnableToExecuteTheWebBrowserX => ResourceManager.GetString("UnableToExecuteTheWebBrowserX", Culture);
        public static string UnknownError => ResourceManager.GetString("UnknownError", Culture);
        public static string UserIsDisabledPleaseContactYourAdministratorToEnableYourAccount => ResourceManager.GetString("UserIsDisabledPleaseContactYourAdministratorToEnableYourAccount", Culture);
        public static string YouMustDoTheInitialSetupViaTheWeb => ResourceManager.GetString("YouMustDoTheInitialSetupViaTheWeb", Culture);
    }
}
