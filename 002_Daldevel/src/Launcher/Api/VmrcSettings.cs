namespace Daldevel.Launcher.Api
{
    /// <summary>
    /// VMware remote console, reached as VNC through a local proxy.
    /// </summary>
    public class VmrcSettings : VncSettings
    {
        public VmrcSettings() : base(SessionType.VMRC)
        { }

        public string VmId { get; set; }
    }
}
