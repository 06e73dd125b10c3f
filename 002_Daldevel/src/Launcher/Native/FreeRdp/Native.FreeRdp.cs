/*
 * Integer enums for FreeRDP color depth, codec level and performance options. Depth and level
 * members equal their own numbers, while performance members are single bits meant to be combined.
 */
namespace Daldevel.Launcher.Native.FreeRdp
{
    /// <summary>
    /// Each value is the bit count itself, so (int)Bpp24 gives 24.
    /// </summary>
    public enum FreeRdpColorDepth : int
    {
        Bpp8  = 8,
        Bpp15 = 15,
        Bpp16 = 16,
        Bpp24 = 24,
        Bpp32 = 32
    }

    public enum FreeRdpCodecLevel : int
    {
        Level6 = 6,
        Level7 = 7,
        Level8 = 8
    }

    /// <summary>
    /// Combine with |; for example, DisableWallpaper | DisableThemes is 1 + 64 = 65 (0x41), and
    /// None is 0.
    /// </summary>
    [System.Flags]
    public enum FreeRdpPerformanceFlags : int
    {
        None                    = 0, // 0x00
        DisableWallpaper        = 1, // 0x01
        AllowFontSmoothing      = 2, // 0x02
        AllowDesktopComposition = 4, // 0x04
        EnableBitmapCache       = 8, // 0x08
        DisableFullWindowDrag   = 16, // 0x10
        DisableMenuAnimations   = 32, // 0x20
        DisableThemes           = 64, // 0x40
    }
}
