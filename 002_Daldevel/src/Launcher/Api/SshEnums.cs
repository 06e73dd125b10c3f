namespace Daldevel.Launcher.Api
{
    /// <summary>
    /// None signs in with the password; any other value signs in with the key in PrivateKeyData.
    /// </summary>
    public enum PrivateKeyType
    {
        None = 0
    }

    public enum PortForwardMode
    {
        Local = 0,
        LocalToRemote = Local,
        Remote = 1,
        Dynamic = 2
    }

    public enum X11AuthenticationProtocol
    {
        Automatic = 0,

        /// <summary>
        /// MIT-MAGIC-COOKIE-1.
        /// </summary>
        Mit = 1
    }
}
