using System;

namespace Daldevel.Launcher.Api
{
    /// <summary>
    /// Passed to the RDP engine as its codec level (6 to 8).
    /// </summary>
    public enum RDPCodecLevel
    {
        Minimum = 6,
        Medium = 7,
        Quality = 8
    }

    /// <summary>
    /// The RDP performance flags (TS_PERF_*), under the names of both settings producers;
    /// EnablePersistentBitmapCaching has no TS_PERF bit and takes the next free one.
    /// </summary>
    [Flags]
    public enum RdpPerformanceFlags
    {
        None = 0,
        DisableWallpaper = 0x01,
        NoDesktopBackground = DisableWallpaper,
        DisableFullWindowDrag = 0x02,
        NoFullWindowDrag = DisableFullWindowDrag,
        DisableMenuAnimations = 0x04,
        NoAnimations = DisableMenuAnimations,
        DisableThemes = 0x08,
        NoVisualStyles = DisableThemes,
        DisableCursorShadow = 0x20,
        DisableCursorSettings = 0x40,
        EnableFontSmoothing = 0x80,
        FontSmoothing = EnableFontSmoothing,
        EnableDesktopComposition = 0x100,
        DesktopComposition = EnableDesktopComposition,
        EnablePersistentBitmapCaching = 0x200,
        PersistentBitmAcaching = EnablePersistentBitmapCaching
    }

    public enum ScreenSizeMode
    {
        /// <summary>
        /// A window of the default size.
        /// </summary>
        Default = 0,
        FixedWindowed = Default,
        FullScreen = 1,
        Fullscreen = FullScreen,

        /// <summary>
        /// Full screen over every monitor.
        /// </summary>
        FullScreenAllScreens = 2,
        Span = FullScreenAllScreens,

        /// <summary>
        /// A window of the given Width and Height.
        /// </summary>
        Custom = 3
    }
}
