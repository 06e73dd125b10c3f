namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// The stored screen size of an entry: full screen, one of the fixed C(width)x(height)
    /// windows, the client's size or a span over every monitor.
    /// </summary>
    public enum ScreenSize
    {
        Fullscreen = 0,
        C640x480 = 1,
        C800x600 = 2,
        C1024x768 = 3,
        C1152x864 = 4,
        C1280x800 = 5,
        C1285x1024 = 6,
        C1440x900 = 7,
        C1400x1050 = 8,
        C1600x1024 = 9,
        C1600x1200 = 10,
        C1600x1280 = 11,
        C1680x1050 = 12,
        C1900x1200 = 13,
        C1920x1080 = 14,
        C1920x1200 = 15,
        C2048x1536 = 16,
        C2560x2048 = 17,
        C3200x2400 = 18,
        C3840x2400 = 19,
        MatchClientSize = 20,
        Span = 21
    }
}
