/*
 * Settings for a Wayk session. Left unset, the three enums take their zero members:
 * SecurePassword, Speed and LocalWhenFullscreen.
 */
namespace Daldevel.Launcher.Api
{
    public class WaykSettings : BaseSettings
    {
        public WaykSettings() : base(SessionType.Wayk)
        { }

        public WaykAuthType PreferredAuthType { get; set; }
        public WaykQualityMode QualityMode { get; set; }
        public KeyboardHook KeyboardHook { get; set; }
        public bool Scaled { get; set; }
    }
}
