/*
 * Holds the fixed value sets that connection entry settings are stored as. Each is a plain enum
 * with explicit numbers, and nothing here reads or converts them.
 */
namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// A yes/no option that may be left to the default.
    /// </summary>
    public enum DefaultBoolean
    {
        /// <summary>
        /// Default is 0, so a field that was never set reads as Default rather than False.
        /// </summary>
        Default = 0,
        True = 1,
        False = 2
    }

    public enum RDPGatewayUsageMethod
    {
        /// <summary>
        /// Never is the only member, and since it is 0 it is also the value an unset field holds.
        /// </summary>
        Never = 0
    }

    public enum FreeRDPCodecLevel
    {
        Minimum = 0,
        Medium = 1,
        Quality = 2
    }

    public enum VNCAuthentificationType
    {
        None = 0,
        VncAuthentication = 1,
        MSLogon = 2,
        MSLogonII = 3,
        MsLogonClear = 4,
        RSAAuthentication = 5,
        ClearText = 6,
        VNCWindowsRDP = 7
    }

    public enum VNCEncoding
    {
        Hextile = 0,
        RRE = 1,
        Zlib = 2,
        Tight = 3,
        TightCompressionLevel0 = 4,
        TightCompressionLevel1 = 5,
        TightCompressionLevel2 = 6,
        TightCompressionLevel3 = 7
    }

    public enum WaykAuthType
    {
        Password = 0,
        SecurityKeyOpenSSHFile = 1,
        SecurityKeyPuTTYPPKFile = 2,
        SecurityKeyUsb = 3
    }

    public enum WaykQualityMode
    {
        Modem = 0,
        BroadBand = 1,
        WAN = 2,
        LAN = 3
    }

    public enum BrowserExtensionLinkerCompareType
    {
        /// <summary>
        /// Numbering starts at 1, so the zero an unset field gets matches no named member.
        /// </summary>
        Regex = 1,
        InstanceAlways = 2
    }
}
