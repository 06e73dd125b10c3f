namespace Daldevel.Launcher.Api
{
    /// <summary>
    /// Each way to sign in carries the names its producers and readers use: PFP (prompt for
    /// permission) asks the remote user and needs no password; the password ways need one.
    /// </summary>
    public enum WaykAuthType
    {
        SecurePassword = 0,
        SecureRemotePassword = SecurePassword,
        Credential = SecurePassword,
        Password = SecurePassword,
        PFP = 1,
        PromptForPermission = PFP,
        Anonym = PFP,
        SrdSpake2 = 2,
        SecurityKeyOpenSSHFile = 3,
        SecurityKeyPuTTYPPKFile = 4,
        SecurityKeyUsb = 5
    }

    /// <summary>
    /// From fastest to best looking; the network names say which link each suits.
    /// </summary>
    public enum WaykQualityMode
    {
        Speed = 0,
        BroadBand = Speed,
        Balance = 1,
        WAN = Balance,
        Quality = 2,
        LAN = Quality
    }

    /// <summary>
    /// Where key combinations such as Alt+Tab go.
    /// </summary>
    public enum KeyboardHook
    {
        LocalWhenFullscreen = 0,
        AlwaysRemote = 1,
        AlwaysLocal = 2,
        StartKeyboardHook = 3
    }
}
