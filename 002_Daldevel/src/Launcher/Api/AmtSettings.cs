namespace Daldevel.Launcher.Api
{
    /// <summary>
    /// Intel AMT KVM, reached as VNC through a local proxy.
    /// </summary>
    public class AmtSettings : VncSettings
    {
        public AmtSettings() : base(SessionType.Amt)
        { }
    }
}
