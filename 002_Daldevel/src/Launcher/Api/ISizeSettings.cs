/*
 * Width and Height pair with ScreenSizeMode.Custom; RdpSettings implements this.
 */
namespace Daldevel.Launcher.Api
{
    public interface ISizeSettings
    {
        ScreenSizeMode ScreenSizeMode { get; set; }
        int Width { get; set; }
        int Height { get; set; }
    }
}
