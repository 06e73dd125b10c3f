using System.Globalization;
using System.Resources;

namespace Daldevel.Launcher
{
    /// <summary>
    /// The strings of BusinessResources.resx, in the Culture set here (the UI culture when null). Each
    /// property is named after its key; keep both files in step.
    /// </summary>
    public class BusinessResources
    {
        private static ResourceManager resourceManager;

        public static ResourceManager ResourceManager => resourceManager ?? (resourceManager = new ResourceManager("Daldevel.Launcher.BusinessResources", typeof(BusinessResources).Assembly));

        public static CultureInfo Culture { get; set; }

        public static string ServerLoginResult_BlackListed => ResourceManager.GetString("ServerLoginResult_BlackListed", Culture);
        public static string ServerLoginResult_DirectoryNotResponding => ResourceManager.GetString("ServerLoginResult_DirectoryNotResponding", Culture);
        public static string ServerLoginResult_DisabledDataSource => ResourceManager.GetString("ServerLoginResult_DisabledDataSource", Culture);
        public static string ServerLoginResult_DisabledUser => ResourceManager.GetString("ServerLoginResult_DisabledUser", Culture);
        public static string ServerLoginResult_DomainNotTrusted => ResourceManager.GetString("ServerLoginResult_DomainNotTrusted", Culture);
        public static string ServerLoginResult_Error => ResourceManager.GetString("ServerLoginResult_Error", Culture);
        public static string ServerLoginResult_ExpiredSubscription => ResourceManager.GetString("ServerLoginResult_ExpiredSubscription", Culture);
        public static string ServerLoginResult_ForcePasswordChange => ResourceManager.GetString("ServerLoginResult_ForcePasswordChange", Culture);
        public static string ServerLoginResult_InGracePeriod => ResourceManager.GetString("ServerLoginResult_InGracePeriod", Culture);
        public static string ServerLoginResult_InvalidDataSource => ResourceManager.GetString("ServerLoginResult_InvalidDataSource", Culture);
        public static string ServerLoginResult_InvalidGeoIP => ResourceManager.GetString("ServerLoginResult_InvalidGeoIP", Culture);
        public static string ServerLoginResult_InvalidIP => ResourceManager.GetString("ServerLoginResult_InvalidIP", Culture);
        public static string ServerLoginResult_InvalidSubscription => ResourceManager.GetString("ServerLoginResult_InvalidSubscription", Culture);
        public static string ServerLoginResult_InvalidUserNamePassword => ResourceManager.GetString("ServerLoginResult_InvalidUserNamePassword", Culture);
        public static string ServerLoginResult_LockedUser => ResourceManager.GetString("ServerLoginResult_LockedUser", Culture);
        public static string ServerLoginResult_NotAccessToApplication => ResourceManager.GetString("ServerLoginResult_NotAccessToApplication", Culture);
        public static string ServerLoginResult_NotApprovedUser => ResourceManager.GetString("ServerLoginResult_NotApprovedUser", Culture);
        public static string ServerLoginResult_NotInTrustedGroup => ResourceManager.GetString("ServerLoginResult_NotInTrustedGroup", Culture);
        public static string ServerLoginResult_ServerNotResponding => ResourceManager.GetString("ServerLoginResult_ServerNotResponding", Culture);
        public static string ServerLoginResult_Success => ResourceManager.GetString("ServerLoginResult_Success", Culture);
        public static string ServerLoginResult_TooManyUserForTheLicense => ResourceManager.GetString("ServerLoginResult_TooManyUserForTheLicense", Culture);
        public static string ServerLoginResult_TwoFactorIsRequired => ResourceManager.GetString("ServerLoginResult_TwoFactorIsRequired", Culture);
        public static string ServerLoginResult_TwoFactorPreconfigured => ResourceManager.GetString("ServerLoginResult_TwoFactorPreconfigured", Culture);
        public static string ServerLoginResult_TwoFactorSecondStepIsRequired => ResourceManager.GetString("ServerLoginResult_TwoFactorSecondStepIsRequired", Culture);
        public static string ServerLoginResult_TwoFactorSmsSended => ResourceManager.GetString("ServerLoginResult_TwoFactorSmsSended", Culture);
        public static string ServerLoginResult_TwoFactorTimeout => ResourceManager.GetString("ServerLoginResult_TwoFactorTimeout", Culture);
        public static string ServerLoginResult_TwoFactorTypeActivatedNotAllowedClientSide => ResourceManager.GetString("ServerLoginResult_TwoFactorTypeActivatedNotAllowedClientSide", Culture);
        public static string ServerLoginResult_TwoFactorTypeNotConfigured => ResourceManager.GetString("ServerLoginResult_TwoFactorTypeNotConfigured", Culture);
        public static string ServerLoginResult_TwoFactorUserEmailNotConfigured => ResourceManager.GetString("ServerLoginResult_TwoFactorUserEmailNotConfigured", Culture);
        public static string ServerLoginResult_TwoFactorUserFraud => ResourceManager.GetString("ServerLoginResult_TwoFactorUserFraud", Culture);
        public static string ServerLoginResult_TwoFactorUserIsDenied => ResourceManager.GetString("ServerLoginResult_TwoFactorUserIsDenied", Culture);
        public static string ServerLoginResult_TwoFactorUserLockedOut => ResourceManager.GetString("ServerLoginResult_TwoFactorUserLockedOut", Culture);
        public static string ServerLoginResult_TwoFactorUserSmsNotConfigured => ResourceManager.GetString("ServerLoginResult_TwoFactorUserSmsNotConfigured", Culture);
        public static string ServerLoginResult_UnableToCreateUser => ResourceManager.GetString("ServerLoginResult_UnableToCreateUser", Culture);
        public static string ServerLoginResult_UserDoesNotBelongToDefaultDomain => ResourceManager.GetString("ServerLoginResult_UserDoesNotBelongToDefaultDomain", Culture);
        public static string ServerLoginResult_UserNotFound => ResourceManager.GetString("ServerLoginResult_UserNotFound", Culture);
        public static string ServerLoginResult_WindowsAuthenticationFailure => ResourceManager.GetString("ServerLoginResult_WindowsAuthenticationFailure", Culture);
    }
}
