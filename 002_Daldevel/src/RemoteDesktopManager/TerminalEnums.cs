namespace Daldevel.RemoteDesktopManager
{
    // The values not named here are read as the Daldevel.Launcher.Api member with the same
    // number (Api value + 1 for WebBrowserApplication), and the named ones are given the value
    // they map to by name, so both ways agree.

    public enum TerminalDisconnectAction
    {
        ReturnToDirectory = 3
    }

    public enum X11AuthenticationProtocol
    {
        Automatic = 0
    }

    public enum InternetProtocol
    {
        Automatic = 0
    }

    public enum KeyboardHook
    {
        StartKeyboardHook = 3
    }

    public enum WebBrowserApplication
    {
        MozillaFirefox = 4
    }
}
