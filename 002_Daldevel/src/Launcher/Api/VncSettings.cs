namespace Daldevel.Launcher.Api
{
    /// <summary>
    /// Settings of the sessions that run the VNC engine: VNC itself and, through the subclasses,
    /// ARD, AMT and VMRC, which take their kind through the constructor.
    /// </summary>
    public class VncSettings : BaseSettings
    {
        public VncSettings(SessionType sessionType) : base(sessionType)
        { }

        public VncAuthenticationType AuthenticationType { get; set; }
        public VncEncoding Encoding { get; set; }

        /// <summary>
        /// Passed to the engine as its quality mode number.
        /// </summary>
        public int Quality { get; set; }
        public string ProxyHost { get; set; }
        public bool ViewOnly { get; set; }
    }
}
