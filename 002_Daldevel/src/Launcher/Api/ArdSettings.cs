namespace Daldevel.Launcher.Api
{
    public class ArdSettings : VncSettings
    {
        public ArdSettings() : base(SessionType.Ard)
        { }

        /// <summary>
        /// Passed to the engine as its session request type number (ask to share, share,
        /// virtual display).
        /// </summary>
        public int SessionRequestType { get; set; }
    }
}
