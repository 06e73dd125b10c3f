namespace Daldevel.Launcher.Api
{
    /// <summary>
    /// Values are one above the stored Hub values (Default comes first), except MozillaFirefox.
    /// </summary>
    public enum WebBrowserApplication
    {
        Default = 0,
        InternetExplorer = 1,
        InternetExplorerExternal = 2,
        AutoEmbedded = 3,
        AutoExternal = 4,
        MozillaFirefox = 5
    }

    public enum WebBrowserSubApplication
    {
        None = 0
    }

    /// <summary>
    /// Zero is no authentication; Basic puts the credentials into the URL.
    /// </summary>
    public enum WebBrowserAuthenticationMode
    {
        Basic = 1
    }

    public enum BrowserExtensionLinkerCompareType
    {
        Base = 0,
        Regex = 1,
        InstanceAlways = 2
    }

    public enum MozillaNetworkProxyType
    {
        Default = 0
    }

    /// <summary>
    /// Values are one above the stored Hub values; no name is read.
    /// </summary>
    public enum ChromeProxyType
    {
    }
}
