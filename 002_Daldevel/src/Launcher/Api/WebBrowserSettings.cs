/*
 * Plain settable members, grouped as browser choice and display, login filling, extension
 * matching, and proxy. Login filling covers the desktop ids, the Mobile ids and an OTP group.
 * Because LauncherSerializer ignores nulls, members that are absent or null in the JSON keep their
 * zero or null values.
 */
namespace Daldevel.Launcher.Api
{
    /// <summary>
    /// A web site opened in the embedded browser, with the form ids used to fill in the login.
    /// </summary>
    public class WebBrowserSettings : BaseSettings, IDomainSettings
    {
        public WebBrowserSettings() : base(SessionType.WebBrowser)
        { }

        public string Url { get; set; }
        public string Domain { get; set; }
        /// <summary>
        /// Left unset, this is Default (0).
        /// </summary>
        public WebBrowserApplication WebBrowserApplication { get; set; }
        public WebBrowserSubApplication WebBrowserSubApplication { get; set; }
        public bool AlwaysLaunchOnProtocolRequest { get; set; }
        public bool Force32Bit { get; set; }
        public bool ForceHttps { get; set; }
        public bool PrivateSession { get; set; }
        public bool NoMerge { get; set; }
        public string LanguageCode { get; set; }
        public bool ShowFavicon { get; set; }
        public bool ShowToolbar { get; set; }
        public bool ShowUrl { get; set; }
        public bool EnableKeyboardShortcuts { get; set; }
        public bool ScriptErrorsSuppressed { get; set; }
        public bool IgnoreCertificateErrors { get; set; }
        public bool IgnoreCertificateAuthentication { get; set; }
        public bool AutomaticRefresh { get; set; }
        public int AutomaticRefreshTime { get; set; }
        public int DelayedRefreshTime { get; set; }
        public string CustomJavaScript { get; set; }

        /// <summary>
        /// Left unset, this holds 0, a value with no member name.
        /// </summary>
        public WebBrowserAuthenticationMode AuthenticationMode { get; set; }
        public bool UrlEncoreCredential { get; set; }
        public bool AutoFillLogin { get; set; }
        public bool AutoSubmit { get; set; }
        public bool DisableAutomation { get; set; }
        public bool UseLegacyClick { get; set; }
        public string FormId { get; set; }
        public string UserNameControlId { get; set; }
        public string PasswordControlId { get; set; }
        public string DomainControlId { get; set; }
        public string SubmitControlId { get; set; }
        /// <summary>
        /// Stays null when the JSON has no such member. Each item is immutable, so Json.NET builds
        /// it through its one constructor, matching JSON members to the parameter names.
        /// </summary>
        public WebCustomAutoFillHtmlItem[] CustomAutoFillHtmlItems { get; set; }
        /// <summary>
        /// The Mobile ids mirror the desktop form ids above one for one, and add
        /// MobileOTPControlId.
        /// </summary>
        public string MobileFormId { get; set; }
        public string MobileUserNameControlId { get; set; }
        public string MobilePasswordControlId { get; set; }
        public string MobileDomainControlId { get; set; }
        public string MobileSubmitControlId { get; set; }
        public string MobileOTPControlId { get; set; }

        public string OTPControlId { get; set; }
        public string OTPCredentialId { get; set; }
        public string OTPKey { get; set; }
        public int OTPCodeSize { get; set; }
        public int OTPTimeStep { get; set; }
        public int OTPHashAlgorithm { get; set; }
        public string PrivateVaultSearchString { get; set; }

        public bool EnableWebBrowserExtension { get; set; }
        /// <summary>
        /// Left unset, this is Base (0).
        /// </summary>
        public BrowserExtensionLinkerCompareType BrowserExtensionLinkerCompareType { get; set; }
        public string RegularExpression { get; set; }

        /// <summary>
        /// The enum has no members, so every value here, including the default 0, is an unnamed
        /// number.
        /// </summary>
        public ChromeProxyType ChromeProxyType { get; set; }
        /// <summary>
        /// Left unset, this is Default (0).
        /// </summary>
        public MozillaNetworkProxyType MozillaProxyType { get; set; }
        public int MozillaManualProxyConfigurationProxyType { get; set; }
        public string ProxyUrl { get; set; }
        public int ProxyPort { get; set; }
        public string ProxyExcludedList { get; set; }
    }
}
