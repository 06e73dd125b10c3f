using System.Globalization;
using System.Resources;

namespace Daldevel.Launcher
{
    /// <summary>
    /// The strings of UIResources.resx, in the Culture set here (the UI culture when null). Each
    /// property is named after its key; keep both files in step.
    /// </summary>
    public class UIResources
    {
        private static ResourceManager resourceManager;

        public static ResourceManager ResourceManager => resourceManager ?? (resourceManager = new ResourceManager("Daldevel.Launcher.UIResources", typeof(UIResources).Assembly));

        public static CultureInfo Culture { get; set; }

        public static string butResumeAndRememberServer => ResourceManager.GetString("butResumeAndRememberServer", Culture);
        public static string FrmPrivateKeyPassphrase_WizardTitle => ResourceManager.GetString("FrmPrivateKeyPassphrase_WizardTitle", Culture);
        public static string FrmSSHGatewayPassword_WizardTitle => ResourceManager.GetString("FrmSSHGatewayPassword_WizardTitle", Culture);
        public static string gbCreateANewFolder => ResourceManager.GetString("gbCreateANewFolder", Culture);
        public static string gbSize => ResourceManager.GetString("gbSize", Culture);
        public static string gbSshPassphrase => ResourceManager.GetString("gbSshPassphrase", Culture);
        public static string lbl2FARequiredMessage => ResourceManager.GetString("lbl2FARequiredMessage", Culture);
        public static string lblAlwaysTrust => ResourceManager.GetString("lblAlwaysTrust", Culture);
        public static string lblDisconnected => ResourceManager.GetString("lblDisconnected", Culture);
        public static string lblDVLS => ResourceManager.GetString("lblDVLS", Culture);
        public static string lblEmail => ResourceManager.GetString("lblEmail", Culture);
        public static string lblError => ResourceManager.GetString("lblError", Culture);
        public static string lblErrorCode => ResourceManager.GetString("lblErrorCode", Culture);
        public static string lblItIsPossibleThatTheHostKeyHasBeenChanged => ResourceManager.GetString("lblItIsPossibleThatTheHostKeyHasBeenChanged", Culture);
        public static string lblNewFolder => ResourceManager.GetString("lblNewFolder", Culture);
        public static string lblRemoteHostIdentificationHasChanged => ResourceManager.GetString("lblRemoteHostIdentificationHasChanged", Culture);
        public static string lblResume => ResourceManager.GetString("lblResume", Culture);
        public static string lblTheFingerprintSentByTheRemoteHostIs => ResourceManager.GetString("lblTheFingerprintSentByTheRemoteHostIs", Culture);
        public static string lblTrustOnce => ResourceManager.GetString("lblTrustOnce", Culture);
        public static string lblWaykPassword => ResourceManager.GetString("lblWaykPassword", Culture);
    }
}
