namespace Daldevel.Launcher.Api
{
    /// <summary>
    /// Passed to the VNC engine as the RFB security type. VncWindowsRdp, MSLogonClear and
    /// ClearText have no RFB number and take values outside that list.
    /// </summary>
    public enum VncAuthenticationType
    {
        None = 1,
        VncAuthentication = 2,
        RSAAuthentication = 5,
        MSLogon = 112,
        MSLogonII = 113,
        VncWindowsRdp = 1001,
        MSLogonClear = 1002,
        ClearText = 1003
    }

    /// <summary>
    /// Passed to the VNC engine as the RFB encoding number.
    /// </summary>
    public enum VncEncoding
    {
        Raw = 0,
        CopyRect = 1,
        Hextile = 5,
        Zlib = 6,
        Tight = 7,
        Zrle = 16,
        H264 = 0x48323634
    }
}
